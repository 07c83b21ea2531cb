namespace Raltero.Metrics
{
    using System;
    using Utils;
    using Utils.Events;

    /// <summary>
    /// The work horse of the metric system.  This class keeps track of metric values
    /// as they are generated.
    /// </summary>
    public class MetricSystemDataProperty : IMetricSystemDataProperty
    {
        private EventHandler<MetricSystemDataArgs> dataChangedHandler;

        private IGameEventProperty value;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricSystemDataProperty"/> class.
        /// </summary>
        /// 
        /// <param name="source">
        /// The item to be used as the source of the copy constructor
        /// </param>
        public MetricSystemDataProperty(MetricSystemDataProperty source)
        {
            // Copy constructor: the value is copied through IGameEventProperty.Copy, and listeners
            // are not carried over.
            Validation.CheckNotNull(source, "source");

            this.Id = source.Id;
            this.value = source.value.Copy();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricSystemDataProperty"/> class.
        /// </summary>
        /// <param name="id">The Metric Path and Name that defines this value</param>
        /// <param name="property">The value that will be stored as data</param>
        public MetricSystemDataProperty(MetricId id, IGameEventProperty property)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(property, "property");

            this.Id = id;
            this.value = property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricSystemDataProperty"/> class.
        /// </summary>
        /// <param name="id">The Metric Path and Name that defines this value</param>
        /// <param name="property">The value that will be stored as data</param>
        /// <param name="currentHandler">If there was previously a listener for the data, then it is to be included</param>
        public MetricSystemDataProperty(MetricId id, IGameEventProperty property, EventHandler<MetricSystemDataArgs> currentHandler)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(property, "property");

            this.Id = id;
            this.value = property;
            this.dataChangedHandler = currentHandler;

            // Fires right away so listeners kept from a replaced placeholder get the first value.
            this.UpdateListeners();
        }

        /// <summary>
        /// Gets the Metric ID (both category and name)
        /// </summary>
        public MetricId Id { get; private set; }

        /// <summary>
        /// Gets the Value of this property
        /// </summary>
        public MetricValue Value
        {
            get
            {
                if (this.value != null)
                {
                    return this.value.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Used to register for data event changes for this particalar value (only)
        /// </summary>
        public event EventHandler<MetricSystemDataArgs> PropertyDataChanged
        {
            // A new subscriber is called immediately with the current value, when there is one, so
            // it needs no separate read.
            add
            {
                this.dataChangedHandler += value;

                if (this.Value != null)
                {
                    EventHelpers.FireEvent(value, this, new MetricSystemDataArgs(this));
                }
            }

            remove
            {
                this.dataChangedHandler -= value;
            }
        }

        /// <summary>
        /// A method used to update the value of this property
        /// </summary>
        /// <param name="property">The update value</param>
        public void UpdateValue(IMetricSystemDataProperty property)
        {
            Validation.CheckNotNull(property, "property");

            this.UpdateValue(property.Value);
        }

        /// <summary>
        /// A method used to update the value of this property
        /// </summary>
        /// <param name="property">The update value</param>
        public void UpdateValue(IGameEventProperty property)
        {
            Validation.CheckNotNull(property, "property");

            if (this.value == null)
            {
                this.value = property;
            }
            else
            {
                // Once a value exists, updates are merged through the stored property's own rule
                // rather than replacing it, so an accumulator adds on to what it holds.
                this.value.UpdateProperty(property.Value);
            }

            this.UpdateListeners();
        }

        /// <summary>
        /// When no value is stored yet, this overload is a no-op and fires nothing.
        /// </summary>
        public void UpdateValue(MetricValue property)
        {
            if (this.value != null)
            {
                this.value.UpdateProperty(property);
                this.UpdateListeners();
            }
        }

        /// <summary>
        /// Used to send updates to any listener of this particular property
        /// </summary>
        private void UpdateListeners()
        {
            MetricSystemDataArgs args = new MetricSystemDataArgs(this);
            EventHelpers.FireEvent(this.dataChangedHandler, this, args);
        }

        public override string ToString()
        {
            // This line format is the save-file record parsed back by LoadLocalPlayerGameData, for
            // example "a/b[kills]|12|". Changing it breaks loading. It throws when Value is null.
            return string.Format("{0}[{1}]|{2}|", this.Id.Path, this.Id.Name, this.Value.Current);
        }
    }
}
