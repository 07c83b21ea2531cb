/*
 * Reports that the app resumed, with a reason, through "notifyResume". A reply whose result
 * contains "ack" yields true, and any other result yields false. The reason is kept only as a
 * parameter and read back for the audit line.
 */
using System;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    internal class ReportResumeRequestHandler : ProxyRequestHandler
    {
        public ReportResumeRequestHandler(IUserSession userSession, string reason, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportResumeMethod, clientHandler)
        {
            this.AddParameter(ReasonKey, reason);
        }

        private string Reason
        {
            get { return this.GetParameter(ReasonKey, (string)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            if (!pcr.Result.ContainsKey(AckKey))
            {
                // A result without "ack" gives false, not an error; only a missing result object
                // counts as a failure in CreateResult.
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
            get { return String.Format("reason={0}", this.Reason); }
        }

        private const string RalteroReportResumeMethod = "notifyResume";
        private const string ReasonKey = "reason";
        private const String AckKey = "ack";
    }
}
