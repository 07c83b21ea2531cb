/*
 * Pairs a game record with its dependency helper and reports download progress once a download set
 * is attached.
 */
namespace Raltero.SideLoading
{
    #region Using Directives

    using Raltero.Api;
    using Raltero.Utils;

    #endregion

    public class GameInfo
    {
        public GameInfo(RalteroGame ralteroGame, IDependencyHelper dependencyHelper)
        {
            Validation.CheckNotNull(ralteroGame, "ralteroGame");
            Validation.CheckNotNull(dependencyHelper, "dependencyHelper");

            this.RalteroGame = ralteroGame;
            this.DependencyHelper = dependencyHelper;
            // Every new GameInfo overwrites the game's state with NeedsDownload, whatever state
            // the game had before.
            this.RalteroGame.State = GameState.NeedsDownload;
        }

        public RalteroGame RalteroGame { get; private set; }

        public string GameId
        {
            get { return RalteroGame.GameId; }
        }

        /// <summary>
        /// Gets the relative percentage of game completion (aka, download complete, use at own risk!).
        /// Useful for game status updates.
        /// </summary>
        /// <returns></returns>
        public float PercentComplete
        {
            // The value is 1 while no set is attached. Otherwise it defers to the set, which
            // reports 0.5 when sizes are unknown.
            get { return DownloadSet == null ? 1 : DownloadSet.PercentComplete; }
        }

        protected internal DownloadSet DownloadSet { get; set; }

        protected internal IDependencyHelper DependencyHelper { get; set; }
    }
}
