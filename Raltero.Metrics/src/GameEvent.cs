namespace Raltero.Metrics
{
    using System.Collections.Generic;
    using Utils;

    /// <summary>
    /// Different types of game events that have been defined, though this may
    /// not be an exhaustive list
    /// </summary>
    public enum GameEventType
    {
        Accumulator,

        Consecutive,

        Highest,

        Lowest,

        Instance,

        /// <summary>
        /// Alias: MostRecent and Instance share one value and cannot be told apart at run time.
        /// </summary>
        MostRecent = Instance
    }

    /// <summary>
    /// The intended interface that objects should use when trying to generate
    /// a game event
    /// </summary>
    public interface IGameEvent
    {
        /// <summary>
        /// Gets the string which describes which metric this game event should be associated with
        /// </summary>
        string GameEventMetricPath { get; }

        /// <summary>
        /// Gets the helper name for this event
        /// </summary>
        string EventName { get; }

        /// <summary>
        /// Gets the properties which are associated with this game event
        /// </summary>
        Dictionary<string, IGameEventProperty> Properties { get; }
    }

    /// <summary>
    /// A property carries its own update rule: UpdateProperty merges an incoming value according to
    /// that rule.
    /// </summary>
    public interface IGameEventProperty
    {
        /// <summary>
        /// Gets the data value associated with this property
        /// </summary>
        MetricValue Value { get; }

        void UpdateProperty(MetricValue value);

        /// <summary>
        /// Used by the copy constructor of MetricSystemDataProperty to copy the stored value.
        /// </summary>
        IGameEventProperty Copy();
    }
}
