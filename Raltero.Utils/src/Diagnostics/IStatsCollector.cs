namespace Raltero.Utils.Diagnostics
{
	public enum AggregationType
	{
		Average
	}

	/// <summary>
	/// Running statistics over a series of values.
	/// </summary>
	public interface IStatsCollector
	{
		string Name { get; }

		long Count { get; }

		double Min { get; }

		double Max { get; }

		double Total { get; }

		double Mean { get; }

		double StandardDeviation { get; }

		void Add(double value);
	}
}
