namespace Raltero.Metrics
{
    using System;
    using System.Collections.Generic;
    using Utils;
    using Utils.Events;

    /// <summary>
    /// A game event as its handlers see it: its metric path and its properties by name.
    /// </summary>
    public class GameEventArgs : EventArgs
    {
        public GameEventArgs(IGameEvent gameEvent)
        {
            this.GameEvent = Validation.CheckNotNull(gameEvent, "gameEvent");
        }

        public IGameEvent GameEvent { get; private set; }

        public string GameEventMetricPath
        {
            get { return this.GameEvent.GameEventMetricPath; }
        }

        public IEnumerable<string> PropertyNames
        {
            get { return this.GameEvent.Properties.Keys; }
        }

        public IGameEventProperty this[string propertyName]
        {
            get { return this.GameEvent.Properties[propertyName]; }
        }
    }

    /// <summary>
    /// Hands every game event to the handlers registered for all events.
    /// </summary>
    public class GameEventService : IGameEventService
    {
        private EventHandler<GameEventArgs> allGameEventsHandlers;

        public void HandleGameEvent(IGameEvent gameEvent)
        {
            EventHelpers.FireEvent(this.allGameEventsHandlers, this, new GameEventArgs(gameEvent));
        }

        public void RegisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            this.allGameEventsHandlers += handler;
        }

        public void UnregisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            this.allGameEventsHandlers -= handler;
        }
    }

    /// <summary>
    /// A property whose updates add to its value (GameEventType.Accumulator).
    /// </summary>
    public class AccumulativeGameEventProperty : IGameEventProperty
    {
        public AccumulativeGameEventProperty(ulong value)
        {
            this.Value = new MetricValue(value);
        }

        public GameEventType EventType
        {
            get { return GameEventType.Accumulator; }
        }

        public MetricValue Value { get; private set; }

        public void UpdateProperty(MetricValue value)
        {
            Validation.CheckNotNull(value, "value");
            this.Value.Add(value.Current);
        }

        public IGameEventProperty Copy()
        {
            return new AccumulativeGameEventProperty(this.Value.Current);
        }
    }

    /// <summary>
    /// A metric that stands for the metrics of the same name below it; its value is their sum.
    /// </summary>
    public class GroupMetricSystemDataProperty : IMetricSystemDataProperty
    {
        private readonly List<IMetricSystemDataProperty> childProperties = new List<IMetricSystemDataProperty>();

        public GroupMetricSystemDataProperty(MetricId id)
        {
            this.Id = Validation.CheckNotNull(id, "id");
        }

        public MetricId Id { get; private set; }

        public MetricValue Value
        {
            get
            {
                ulong total = 0;
                foreach (IMetricSystemDataProperty child in this.childProperties)
                {
                    total += child.Value == null ? 0 : child.Value.Current;
                }
                return new MetricValue(total);
            }
        }

        public event EventHandler<MetricSystemDataArgs> PropertyDataChanged;

        public void AddChildProperty(IMetricSystemDataProperty property)
        {
            this.childProperties.Add(Validation.CheckNotNull(property, "property"));
        }

        public void UpdateValue(IMetricSystemDataProperty property)
        {
        }

        public void UpdateValue(IGameEventProperty property)
        {
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]|{2}|", this.Id.Path, this.Id.Name, this.Value.Current);
        }
    }
}
