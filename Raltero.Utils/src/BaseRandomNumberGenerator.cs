namespace Raltero.Utils
{
    /// <summary>
    /// Provides a simple base-class for generating random number values
    /// </summary>
    public abstract class BaseRandomNumberGenerator : IRandomNumberGenerator
    {
        #region IRandomNumberGenerator Members

        /// <summary>
        /// Returns a random value between 0 (inc) and 1 (exc)
        /// </summary>
        /// <returns></returns>
        public abstract double GetRandomValue();

        #endregion
    }
}
