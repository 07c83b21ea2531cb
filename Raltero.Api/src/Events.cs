/*
 * Declares named event domains and the shared AnalyticEventType values for application and
 * announcement analytics. Each name is what AnalyticEvent.Serialize writes under type. The
 * announcement types are used by the announcement analytics with the Open, Complete and Cancel
 * verbs, and AppRating is used by AppRatingAnalytic.
 */
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Json;

namespace Raltero.Api
{
    public class EventDomain : NamedAuditItem
    {
        public EventDomain(string eventDomain) : base (eventDomain)
        {
        }
    }

    public static class ApplicationEventTypes
    {
        /// <summary>
        /// Deserialize builds a new AnalyticEventType from the stored name, so a deserialized event
        /// holds a different instance from these fields.
        /// </summary>
        public static readonly AnalyticEventType Install = new AnalyticEventType("Install");
        public static readonly AnalyticEventType InstallAttribution = new AnalyticEventType("InstallAttribution");
        public static readonly AnalyticEventType Upgrade = new AnalyticEventType("Upgrade");
        public static readonly AnalyticEventType Launch = new AnalyticEventType("Launch");
        public static readonly AnalyticEventType Pause = new AnalyticEventType("Pause");
        public static readonly AnalyticEventType Resume = new AnalyticEventType("Resume");
        public static readonly AnalyticEventType Sound = new AnalyticEventType("Sound");
        public static readonly AnalyticEventType AppRating = new AnalyticEventType("AppRating");
        public static readonly AnalyticEventType View = new AnalyticEventType("View");
    }

    public static class AnnouncementEventTypes
    {
        public static readonly AnalyticEventType Impression = new AnalyticEventType("Impression");
        public static readonly AnalyticEventType Click = new AnalyticEventType("Click");
        public static readonly AnalyticEventType Close = new AnalyticEventType("Close");
    }
}
