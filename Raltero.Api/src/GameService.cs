namespace Raltero.Api
{
    /// <summary>
    /// Keeps the game being played; setting it raises the core application's game events.
    /// </summary>
    public class GameService : IGameService
    {
        private IGameDescriptor activeGame;

        public IGameDescriptor ActiveGame
        {
            get { return activeGame; }
            set
            {
                CoreApplication core = RalteroApplication.Instance.CoreApplication as CoreApplication;
                if (activeGame != null && core != null) { core.OnGameActivating(activeGame.GameId, false); }
                activeGame = value;
                if (activeGame != null && core != null) { core.OnGameActivating(activeGame.GameId, true); }
            }
        }

        /// <summary>
        /// Metrics of the active game are kept under its id.
        /// </summary>
        public string ActiveMetricPath
        {
            get { return activeGame == null ? null : activeGame.GameId; }
        }
    }
}
