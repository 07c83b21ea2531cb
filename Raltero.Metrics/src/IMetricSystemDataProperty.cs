namespace Raltero.Metrics
{
    using System;

    /// <summary>
    /// Common shape for defined, group and undefined metric leaves in the tree.
    /// </summary>
    public interface IMetricSystemDataProperty
    {
        /// <summary>
        /// The full path and name of the leaf, used as the cache key in the root.
        /// </summary>
        MetricId Id { get; }

        /// <summary>
        /// Gets the data which this object represents
        /// </summary>
        MetricValue Value { get; }

        /// <summary>
        /// Used to register for data event changes for this particalar value (only)
        /// </summary>
        event EventHandler<MetricSystemDataArgs> PropertyDataChanged;

        /// <summary>
        /// A method used to update the value of this property
        /// </summary>
        /// <param name="property">Bumps up the values in the Metric System Data</param>
        void UpdateValue(IMetricSystemDataProperty property);

        /// <summary>
        /// A method used to update the value of this property
        /// </summary>
        /// <param name="property">Bumps up the values in the Metric System Data</param>
        void UpdateValue(IGameEventProperty property);
    }
}
