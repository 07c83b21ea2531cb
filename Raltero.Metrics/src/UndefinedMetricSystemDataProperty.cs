namespace Raltero.Metrics
{
    using System;
    using Utils;

    /// <summary>
    /// Used to describe a child of a metric where it does not exist (if all it's siblings exist)
    /// </summary>
    public class UndefinedMetricSystemDataProperty : IMetricSystemDataProperty
    {
        /// <summary>
        /// Public so MetricSystemData can pass the listeners on when it replaces this placeholder.
        /// </summary>
        public EventHandler<MetricSystemDataArgs> dataChangedHandler;

        private MetricId id;

        /// <summary>
        /// Gets the Metric Id which this object represents
        /// </summary>
        public MetricId Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Gets the data which this object represents
        /// </summary>
        public MetricValue Value
        {
            // Always null, which is why listing and saving skip this type.
            get { return null; }
        }

        /// <summary>
        /// Used to register for data event changes for this particular value (only)
        /// </summary>
        public event EventHandler<MetricSystemDataArgs> PropertyDataChanged
        {
            add { this.dataChangedHandler += value; }

            remove { this.dataChangedHandler -= value; }
        }

        /// <summary>
        /// A method used to update the value of this property
        /// </summary>
        /// <param name="property">Bumps up the values in the Metric System Data</param>
        public void UpdateValue(IMetricSystemDataProperty property)
        {
            Validation.CheckNotNull(property, "property");
        }

        /// <summary>
        /// A method used to update the value of this property
        /// </summary>
        /// <param name="property">Bumps up the values in the Metric System Data</param>
        public void UpdateValue(IGameEventProperty property)
        {
            Validation.CheckNotNull(property, "property");
        }
    }
}
