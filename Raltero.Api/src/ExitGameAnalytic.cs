namespace Raltero.Api
{
    /// <summary>
    /// An analytic representing when a game is exited.
    /// </summary>
    public class ExitGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.ExitGameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">Game identifier.</param>
        public ExitGameAnalytic(string gameId) : base(gameId, GameEventTypes.Play, AnalyticEventVerb.End)
        {
        }
    }
}
