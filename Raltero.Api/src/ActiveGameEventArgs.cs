using System;

namespace Raltero.Api
{
    /// <summary>
    /// Arguments passed to an application handler or listener about which game is active.
    /// </summary>
    public class ActiveGameEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.ActiveGameEventArgs"/> class.
        /// </summary>
        /// <param name="gameDescriptor">Game descriptor.</param>
        public ActiveGameEventArgs(IGameDescriptor gameDescriptor)
        {
            // Stored without a check, so a null descriptor is accepted.
            ActiveGame = gameDescriptor;
        }

        /// <summary>
        /// The current game state.
        /// </summary>
        public IGameDescriptor ActiveGame
        {
            get;
            private set;
        }
    }
}
