/*
 * A game event property that sums: each update adds the given metric's current value, so 5 updated
 * with 3 becomes 8.
 */
namespace Raltero.Metrics
{
    using Utils;

    /// <summary>
    /// A property whose updates add to its value.
    /// </summary>
    public class AccumulativeGameEventProperty : IGameEventProperty
    {
        public AccumulativeGameEventProperty(ulong value)
        {
            this.Value = new MetricValue(value);
        }

        public MetricValue Value { get; private set; }

        public void UpdateProperty(MetricValue value)
        {
            Validation.CheckNotNull(value, "value");
            this.Value.Add(value.Current);
        }

        public IGameEventProperty Copy()
        {
            // The copy gets its own MetricValue, so later updates to either one do not change the
            // other.
            return new AccumulativeGameEventProperty(this.Value.Current);
        }
    }
}
