using System;

namespace Raltero.Utils.Diagnostics
{
    /// <summary>
    /// Keeps running totals instead of the values, so memory stays constant however many values are
    /// added.
    /// </summary>
    [Serializable]
    public class StatsCollector : IStatsCollector
    {
        #region Fields

        private double? min;
        private double? max;
        private AggregationType aggregationType;
        private double mostRecent;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StatsCollector"/> class,
        /// keeping a running average.
        /// </summary>
        /// <param name="name">The name of the statistic</param>
        public StatsCollector(string name) : this(name, AggregationType.Average) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatsCollector"/> class
        /// with the given aggregation type.
        /// </summary>
        /// <param name="name">The name of the statistic</param>
        /// <param name="aggregationType">The type of the aggregation.</param>
        public StatsCollector(string name, AggregationType aggregationType)
        {
            Validation.CheckString(name, "name");
            Name = name;
            // The single-argument constructor passes Average.
            AggregationType = aggregationType;
        }

        #endregion

        #region IStatsCollector Members

        /// <summary>
        /// Gets the name of this aggregation.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the total count of values collected.
        /// </summary>
        /// <value>The count.</value>
        public long Count { get; protected set; }

        #endregion

        #region Statistics

        /// <summary>
        /// Sets the type of the aggregation.
        /// </summary>
        /// <value>The type of the aggregation.</value>
        private AggregationType AggregationType { set { aggregationType = value; } }

        /// <summary>
        /// Sets the most recent value.
        /// </summary>
        /// <value>The most recent value.</value>
        protected double MostRecent { set { mostRecent = value; } }

        /// <summary>
        /// Gets the sum of squares.
        /// </summary>
        /// <value>The sum of squares.</value>
        public double SumOfSquares { get; protected set; }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public double Min
        {
            // With no values, Min reports double.MaxValue and Max reports double.MinValue instead
            // of throwing.
            get { return Count <= 0 ? double.MaxValue : min.Value; }
            protected set { min = value; }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public double Max
        {
            get { return Count <= 0 ? double.MinValue : max.Value; }
            protected set { max = value; }
        }

        /// <summary>
        /// Gets the total.
        /// </summary>
        /// <value>The total.</value>
        public double Total { get; protected set; }

        /// <summary>
        /// Gets the mean.
        /// </summary>
        /// <value>The mean.</value>
        public double Mean { get { return Count <= 0 ? 0 : Total / Count; } }

        /// <summary>
        /// Gets the variance.
        /// </summary>
        /// <value>The variance.</value>
        public double Variance
        {
            // Population variance, E[x²] minus mean². Example: values 2 and 4 give Total 6,
            // SumOfSquares 20 and mean 3, so variance is 20/2 − 9 = 1 and the standard deviation
            // is 1.
            get { return Count <= 0 ? 0 : SumOfSquares / Count - Mean * Mean; }
        }

        /// <summary>
        /// Gets the standard deviation.
        /// </summary>
        /// <value>The standard deviation.</value>
        public double StandardDeviation { get { return Count <= 0 ? 0 : Math.Sqrt(Variance); } }

        #endregion

        #region Manipulation

        /// <summary>
        /// Adds this entry to the set of available data.
        /// </summary>
        /// <param name="value">The value.</param>
        public virtual void Add(double value)
        {
            MostRecent = value;
            Count++;
            Total += value;
            SumOfSquares += value * value;
            // The first value sets both min and max, because the fields start without a value.
            if (!min.HasValue || min.Value > value) { this.Min = value; }
            if (!max.HasValue || value > max.Value) { this.Max = value; }
        }
        #endregion
    }
}
