namespace Raltero.Utils
{
	public interface IRandomNumberGenerator
	{
		/// <summary>
		/// Returns a random value between 0 (inc) and 1 (exc)
		/// </summary>
		double GetRandomValue();
	}
}
