/*
 * Builds a Complete analytic event from statistics collectors by flattening each collector into
 * four keyed values. AddCollectors is public and static, so any AnalyticEvent can take the same
 * values.
 */
using System.Collections.Generic;
using System.Collections;

namespace Raltero.Api
{
    using Raltero.Utils;
    using Raltero.Utils.Diagnostics;

    public class StatsAnalyticEvent : AnalyticEvent
    {
        public StatsAnalyticEvent(
            AnalyticEventClass eventClass,
            AnalyticEventType eventType,
            IEnumerable<IStatsCollector> collectors)
            : base(eventClass, eventType, AnalyticEventVerb.Complete)
        {
            AddCollectors(this, collectors);
        }

        public static void AddCollectors(AnalyticEvent analyticEvent, IEnumerable<IStatsCollector> collectors)
        {
            Validation.CheckNotNull(analyticEvent, "analyticEvent");
            // Both arguments are checked before the loop, so a failed check adds nothing to the
            // event.
            Validation.CheckEnumerable(collectors, "collectors");

            foreach (IStatsCollector collector in collectors)
            {
                // Keys are built from the collector name, so a collector named "load" adds
                // "load.Mean", "load.Min", "load.Max" and "load.StdDev".
                analyticEvent.Set(string.Format("{0}.Mean", collector.Name), collector.Mean);
                analyticEvent.Set(string.Format("{0}.Min", collector.Name), collector.Min);
                analyticEvent.Set(string.Format("{0}.Max", collector.Name), collector.Max);
                analyticEvent.Set(string.Format("{0}.StdDev", collector.Name), collector.StandardDeviation);
            }
        }
    }
}
