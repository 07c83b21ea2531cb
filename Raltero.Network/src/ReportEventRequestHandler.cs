/*
 * Reports a categorized event through "notifyEvent". The category, action, campaign identifier and
 * label are stored as parameters, followed by any extra data. A reply whose result contains "ack"
 * yields true. The private getters read the stored values back for the audit line.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    internal class ReportEventRequestHandler : ProxyRequestHandler
    {
        public ReportEventRequestHandler(IUserSession userSession, String category, String action, String campaignIdentifier, String label, IEnumerable<KeyValuePair<String, Object>> extraData, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportEventMethod, clientHandler)
        {
            // Null arguments are still stored, so their keys are sent with null values.
            this.AddParameter(CategoryKey, category);
            this.AddParameter(ActionKey, action);
            this.AddParameter(CampaignKey, campaignIdentifier);
            this.AddParameter(LabelKey, label);
            // Merged without overwriting, so extra data cannot replace the four fields above.
            this.AddParameters(extraData);
        }

        private String Category
        {
            get { return this.GetParameter(CategoryKey, (String)null); }
        }

        private String Action
        {
            get { return this.GetParameter(ActionKey, (String)null); }
        }

        private String Campaign
        {
            get { return this.GetParameter(CampaignKey, (String)null); }
        }

        private String Label
        {
            get { return this.GetParameter(LabelKey, (String)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            if (!pcr.Result.ContainsKey(AckKey))
            {
                // Only the presence of "ack" decides the outcome; its value is not read.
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
            // Values come from the parameter map, so each shows what was sent, with null shown as
            // empty.
            get { return String.Format("category={0}, action={1}, campaign={2}, label={3}", this.Category, this.Action, this.Campaign, this.Label); }
        }

        private const String RalteroReportEventMethod = "notifyEvent";
        private const String CategoryKey = "category";
        private const String ActionKey = "action";
        /// <summary>
        /// The campaign identifier is sent under "label" and the label under "alternateLabel".
        /// Changing either string changes the key the server receives for that field.
        /// </summary>
        private const String CampaignKey = "label";
        private const String LabelKey = "alternateLabel";
        private const String AckKey = "ack";
    }
}
