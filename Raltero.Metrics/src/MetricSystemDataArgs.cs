/*
 * Event data for metric change notifications, holding a property's id and the same value object
 * that property returned when these args were built.
 */
namespace Raltero.Metrics
{
    using System;
    using Utils;

    public class MetricSystemDataArgs : EventArgs
    {
        public MetricSystemDataArgs(IMetricSystemDataProperty property)
        {
            Validation.CheckNotNull(property, "property");
            this.Id = property.Id;
            this.Data = property.Value;
        }

        public MetricValue Data { private set; get; }

        public MetricId Id { private set; get; }
    }
}
