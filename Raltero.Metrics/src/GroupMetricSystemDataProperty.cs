namespace Raltero.Metrics
{
    using System.Collections.Generic;

    /// <summary>
    /// A metric that stands for the metrics of the same name below it: MetricSystemData adds
    /// each new leaf of that name to it.
    /// </summary>
    public class GroupMetricSystemDataProperty
    {
        private readonly List<IMetricSystemDataProperty> childProperties = new List<IMetricSystemDataProperty>();

        public void AddChildProperty(IMetricSystemDataProperty property)
        {
            this.childProperties.Add(property);
        }
    }
}
