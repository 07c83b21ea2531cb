/*
 * Reports an app launch through "notifyFirstLaunch" without a user session, sending any extra data
 * plus the app version. It yields true when the reply's result contains "ack". The protected
 * constructor lets ReportInstallRequestHandler send the same data under another method name.
 */
using System;
using System.Collections.Generic;

using Raltero.Utils;
using Raltero.Utils.Json;

using Raltero.Network;

namespace Raltero.Network
{
    internal class ReportLaunchRequestHandler : ProxyRequestHandler
    {
        public ReportLaunchRequestHandler(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
            : this(RalteroReportLaunchMethod, appVersion, extraData, clientHandler)
        {
        }

        protected ReportLaunchRequestHandler(String method, Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
            : base(method, clientHandler)
        {
            if (extraData != null)
            {
                this.AddParameters(extraData);
            }

            // Added after the extra data through the indexer, so it replaces any "appVersion"
            // entry that extraData carried. The Version object itself is stored, not its text.
            this.AddParameter(AppVersionKey, appVersion);
        }

        private Version AppVersion
        {
            get { return this.GetParameter(AppVersionKey, (Version)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            if (!pcr.Result.ContainsKey(AckKey))
            {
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
            // Formats the stored Version through its ToString, such as "2.1.0", or empty when none
            // was given.
            get { return String.Format("appVersion={0}", this.AppVersion); }
        }

        private const String RalteroReportLaunchMethod = "notifyFirstLaunch";
        private const String AppVersionKey = "appVersion";
        private const String AckKey = "ack";
    }
}
