/*
 * Reports a registration key through "notifyRegister" for the given session and yields true when
 * the reply's result contains "ack". The key is stored once as a parameter and read back for the
 * audit line.
 */
using System;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    internal class ReportRegistrationRequestHandler : ProxyRequestHandler
    {
        public ReportRegistrationRequestHandler(IUserSession userSession, String registrationKey, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportRegistrationMethod, clientHandler)
        {
            // Stored even when null, in which case the key is sent with a null value and the audit
            // shows it as empty.
            this.AddParameter(RegKey, registrationKey);
        }

        private String RegistrationKey
        {
            get { return this.GetParameter(RegKey, (String)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            if (!pcr.Result.ContainsKey(AckKey))
            {
                // Only the presence of "ack" is checked; its value is not read.
                return AsyncCallResult.False;
            }

            return AsyncCallResult.True;
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            if (!result.GetResult<bool>())
            {
                return "Failed";
            }
            else
            {
                return "Succeeded";
            }
        }

        public override string AuditDescription
        {
            get { return String.Format("regKey={0}", this.RegistrationKey); }
        }

        private const String RalteroReportRegistrationMethod = "notifyRegister";
        private const String RegKey = "regKey";
        private const String AckKey = "ack";
    }
}
