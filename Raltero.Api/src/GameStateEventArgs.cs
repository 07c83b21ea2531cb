using System;

using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// Arguments passed to an application handler or listener when a game state changes.
    /// </summary>
    public class GameStateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.GameStateEventArgs"/> class.
        /// </summary>
        /// <param name="gameDescriptor">Game descriptor.</param>
        /// <param name="gameState">Game state.</param>
        public GameStateEventArgs(IGameDescriptor gameDescriptor, GameActivationState gameState)
        {
            // Only the descriptor is checked for null. The state is taken as passed, and both are
            // fixed after construction.
            Validation.CheckNotNull(gameDescriptor, "gameDescriptor");
         
            GameDescriptor = gameDescriptor;
            GameState = gameState;
        }

        /// <summary>
        /// The game descriptor.
        /// </summary>
        public IGameDescriptor GameDescriptor
        {
            get;
            private set;
        }

        /// <summary>
        /// The current game state.
        /// </summary>
        public GameActivationState GameState
        {
            get;
            private set;
        }
    }
}
