/*
 * Application View event for a view identifier, with a verb chosen by the caller and optional
 * extra data.
 */
using System.Collections.Generic;

namespace Raltero.Api
{
    using Raltero.Utils;

    public class ViewAnalytic : AnalyticEvent
    {
        public ViewAnalytic(ViewEventId view, AnalyticEventVerb verb)
            : this(view, verb, null)
        {
        }

        public ViewAnalytic(ViewEventId view, AnalyticEventVerb verb, Dictionary<string, object> eventData)
            : base(AnalyticEventClass.Application, ApplicationEventTypes.View, verb, eventData)
        {
            // Runs after the base constructor, so the event data is already set before the view is
            // checked and stored.
            Validation.CheckNotNull(view, "view");
            View = view;
        }

        public ViewEventId View 
        {
            get { return GetData<ViewEventId>(ViewKey); }
            private set { this[ViewKey] = value; }
        }

        private const string ViewKey = "view";
    }
}
