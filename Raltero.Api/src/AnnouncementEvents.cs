/*
 * Records announcement impressions, clicks and closes as analytics events under the Announcement
 * event class. The base analytic keeps the campaign, the action URL and an optional label in the
 * event data under the keys campaign, viewUrl and label. Each subclass fixes the event type and
 * verb: Impression with Open, Click with Complete, and Close with Cancel. Of the three subclasses,
 * only the click and close events pass a label.
 */
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Json;

namespace Raltero.Api
{
    /// <summary>
    /// Base analytical event for announcements.
    /// </summary>
    public class AnnouncementAnalytic : AnalyticEvent
    {
        public AnnouncementAnalytic(AnalyticEventType eventType, AnalyticEventVerb verb, string campaign, string actionUrl) 
            : base(AnalyticEventClass.Announcement, eventType, verb)
        {
            // The campaign is required, but actionUrl is stored unchecked, so ViewUrl may hold
            // null.
            Validation.CheckString(campaign, "campaign");

            Campaign = campaign;
            ViewUrl = actionUrl;
        }

        /// <summary>
        /// Chains to the first constructor, so the campaign and URL are stored before the label is
        /// checked and added.
        /// </summary>
        public AnnouncementAnalytic(AnalyticEventType eventType, AnalyticEventVerb verb, string campaign, string label, string actionUrl) 
            : this(eventType, verb, campaign, actionUrl)
        {
            Validation.CheckString(label, "label");

            Label = label;
        }

        public string Campaign
        {
            get
            {
                return GetData<string>("campaign", null);
            }
            private set
            {
                this["campaign"] = value;
            }
        }

        public string ViewUrl
        {
            get
            {
                return GetData<string>("viewUrl", null);
            }
            private set
            {
                this["viewUrl"] = value;
            }
        }

        public string Label
        {
            get
            {
                // Returns null when no label was stored, as for an impression event.
                return GetData<string>("label", null);
            }
            private set
            {
                this["label"] = value;
            }
        }
    }

    /// <summary>
    /// An analytical event fired when an announcement has an impression.
    /// </summary>
    public class AnnouncementImpressionAnalytic : AnnouncementAnalytic
    {
        /// <summary>
        /// Uses the four-argument base constructor, so no label key is written for impressions.
        /// </summary>
        public AnnouncementImpressionAnalytic(string campaign, string viewUrl) : base(AnnouncementEventTypes.Impression, 
            AnalyticEventVerb.Open, campaign, viewUrl)
        {
        }
    }

    /// <summary>
    /// An analytical event fired when an announcement has a click.
    /// </summary>
    public class AnnouncementClickedAnalytic : AnnouncementAnalytic
    {
        public AnnouncementClickedAnalytic(string campaign, string clickLabel, string viewUrl) : base(AnnouncementEventTypes.Click, 
            AnalyticEventVerb.Complete, campaign, clickLabel, viewUrl)
        {
        }
    }

    /// <summary>
    /// An analytical event fired when an announcement has a close.
    /// </summary>
    public class AnnouncementClosedAnalytic : AnnouncementAnalytic
    {
        public AnnouncementClosedAnalytic(string campaign, string closeLabel, string viewUrl) : base(AnnouncementEventTypes.Close, 
            AnalyticEventVerb.Cancel, campaign, closeLabel, viewUrl)
        {
        }
    }
}
