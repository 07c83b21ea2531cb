namespace Raltero.Metrics
{
    using System.Collections.Generic;

    /// <summary>
    /// Entry point for code that updates metrics directly, without going through game events.
    /// </summary>
    public interface IMetricSystemService
    {
        /// <summary>
        /// A method used to update metrics where game event data is not used to update them
        /// </summary>
        /// <param name="id">The metric category and name to be included</param>
        /// <param name="value">
        /// The value to change the metric by
        /// </param>
        void AddValueToMetric(MetricId id, MetricValue value);

        /// <summary>
        /// Used for debug where it collects the current state of all metric values
        /// </summary>
        /// <returns>
        /// A list of strings with important information about the various properties
        /// </returns>
        IList<string> GetAllCurrentMetricValues();
    }
}
