/*
 * Routes analytic events to subscribers. AllEvents handlers get every event, and handlers
 * registered for an event class get only events whose class has the same Name. One lock on the
 * classHandlers dictionary guards both the dictionary and the AllEvents delegate. Publish only
 * copies the delegates under that lock and calls them after releasing it.
 */
namespace Raltero.Api
{
    using System.Collections.Generic;
    using Raltero.Utils;

    /// <summary>
    /// Hands each published event to the AllEvents listeners, then to the listeners of its class.
    /// </summary>
    public class AnalyticEventService : IAnalyticEventService
    {
        /// <summary>
        /// Keyed by class name, not class instance, so two AnalyticEventClass objects with the same
        /// Name share one delegate chain.
        /// </summary>
        private readonly Dictionary<string, AnalyticEventHandler> classHandlers = new Dictionary<string, AnalyticEventHandler>();
        private AnalyticEventHandler allEventsHandlers;

        public event AnalyticEventHandler AllEvents
        {
            add { lock (classHandlers) { allEventsHandlers += value; } }
            remove { lock (classHandlers) { allEventsHandlers -= value; } }
        }

        public void Publish(IAnalyticEvent analyticEvent)
        {
            Validation.CheckNotNull(analyticEvent, "analyticEvent");
            AnalyticEventHandler all;
            AnalyticEventHandler byClass;
            lock (classHandlers)
            {
                all = allEventsHandlers;
                classHandlers.TryGetValue(analyticEvent.EventClass.Name, out byClass);
            }
            // Handlers run outside the lock, so one can register or unregister without blocking;
            // this call still uses the copies taken above.
            if (all != null) { all(analyticEvent); }
            if (byClass != null) { byClass(analyticEvent); }
        }

        public void RegisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventHandler handler)
        {
            Validation.CheckNotNull(eventClass, "eventClass");
            Validation.CheckNotNull(handler, "handler");
            lock (classHandlers)
            {
                AnalyticEventHandler handlers;
                classHandlers.TryGetValue(eventClass.Name, out handlers);
                // With no entry, handlers is null and null + handler is just handler. Registering
                // the same handler twice makes it run twice per event.
                classHandlers[eventClass.Name] = handlers + handler;
            }
        }

        public void UnregisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventHandler handler)
        {
            Validation.CheckNotNull(eventClass, "eventClass");
            lock (classHandlers)
            {
                AnalyticEventHandler handlers;
                if (classHandlers.TryGetValue(eventClass.Name, out handlers))
                {
                    // Removing the last handler leaves the key mapped to null, which Publish
                    // skips.
                    classHandlers[eventClass.Name] = handlers - handler;
                }
            }
        }
    }
}
