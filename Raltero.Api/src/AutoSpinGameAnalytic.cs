using System;

namespace Raltero.Api
{
    /// <summary>
    /// An analytics class for the for the auto spin game event - for when autospin is started/stopped/interrupted.
    /// </summary>
    public class AutoSpinGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AutoSpinGameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">Game identifier.</param>
        /// <param name="count">Count.</param>
        public AutoSpinGameAnalytic(String gameId, int count) : base(gameId, GameEventTypes.AutoSpin, count > 0 ? AnalyticEventVerb.Start : (count == 0 ? AnalyticEventVerb.Complete : AnalyticEventVerb.Cancel))
        {
            // The verb follows count: positive means Start, zero Complete and negative Cancel.
            // Only a start records the count, so 25 stores 25, while 0 or -1 leave the key absent.
            if (count > 0)
            {
                AutoSpinCount = count;
            }
        }
            
        /// <summary>
        /// The number of auto spins requests, if applicable.
        /// </summary>
        public int AutoSpinCount
        {
            get
            {
                // Reads 0 when no count was stored.
                return GetData<int>("autoSpinCount", 0);
            }
            private set
            {
                this["autoSpinCount"] = value;
            }
        }
    }
}
