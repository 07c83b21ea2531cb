namespace Raltero.Metrics
{
    using System;
    using Utils;

    public class MetricValue : IEquatable<ulong>
    {
        /// <summary>
        /// Creates a new MetricValue
        /// </summary>
        /// <param name="value">The new MetricValue's starting value, Base and Current will be the same.</param>
        public MetricValue(ulong value)
        {
            // Base stays at this starting value for the life of the object, so Delta counts only
            // what has been added since.
            this.Base = this.Current = value;
        }

        /// <summary>
        /// The first value the metric attains, this won't change if Add is used.
        /// </summary>
        public ulong Base { get; private set; }

        /// <summary>
        /// The current value of the metric.
        /// </summary>
        public ulong Current { get; private set; }

        /// <summary>
        /// The delta from the Base.
        /// </summary>
        public ulong Delta
        {
            // Never negative in practice, since Add rejects negative amounts.
            get { return this.Current - this.Base; }
        }

        /// <summary>
        /// Add to the Current amount in this MetricValue.
        /// </summary>
        /// <param name="amount">The non-negative amount to add.</param>
        public void Add(float amount)
        {
            Validation.CheckNotNegative(amount, "amount");

            // The amount is rounded to the nearest whole number, so 2.5 becomes 2 under
            // Math.Round's default rounding and 0.4 adds nothing.
            this.Current += (ulong)Math.Round(amount);
        }

        public override bool Equals(object obj)
        {
            // Equal only to a boxed ulong that matches Current. Another MetricValue never compares
            // equal through this method.
            return obj != null && obj is ulong && this == (ulong)obj;
        }

        public override string ToString()
        {
            return String.Format("{0} (+{1})", this.Current, this.Delta);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool Equals(ulong other)
        {
            return this == other;
        }

        public static bool operator ==(MetricValue value, ulong other)
        {
            // A null MetricValue is never equal to any number, not even zero.
            if (ReferenceEquals(value, null))
            {
                return false;
            }

            return value.Current == other;
        }

        public static bool operator !=(MetricValue value, ulong other)
        {
            return !(value == other);
        }
    }
}
