/*
 * Reports an analytic event through "reportAnalyticEvent", sending the caller's key/value data as
 * the parameters. The event's audit name is built from its "class", "type" and "verb" entries. A
 * reply counts as true when its result holds an "ack" key.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    public class ReportAnalyticRequestHandler : ProxyRequestHandler
    {
        public ReportAnalyticRequestHandler(IUserSession userSession,
                                            IEnumerable<KeyValuePair<string, object>> analyticData,
                                            AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportAnalyticMethod, clientHandler)

        {
            this.AddParameters(analyticData);
            // Each missing key falls back to its own name, so {"class":"shop","verb":"open"} gives
            // "shop/type/open". A key present with a null value yields an empty segment.
            this.AnalyticName = String.Format("{0}/{1}/{2}", this.GetParameter<string>("class", "class"),
                                                              this.GetParameter<string>("type", "type"),
                                                              this.GetParameter<string>("verb", "verb"));
        }

        private string AnalyticName { get; set; }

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
            return String.Format("{0} {1}", this.AnalyticName, result.GetResult<bool>() ? "Succeeded" : "Failed");
        }

        public override string AuditDescription
        {
            get { return String.Format("analytic={0}", this.AnalyticName); }
        }

        private const String RalteroReportAnalyticMethod = "reportAnalyticEvent";
        private const String AnalyticNameKey = "analytic";
        private const String AckKey = "ack";
    }
}
