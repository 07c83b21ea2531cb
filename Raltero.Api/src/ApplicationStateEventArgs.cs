using System;

namespace Raltero.Api
{
    /// <summary>
    /// Arguments passed to an application handler or listener about app state.
    /// </summary>
    public class ApplicationStateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.ApplicationStateEventArgs"/> class.
        /// </summary>
        /// <param name="applicationState">Application state.</param>
        public ApplicationStateEventArgs(ApplicationState applicationState)
        {
            // Stored as given. The state cannot change afterwards, so each new state needs a new
            // instance.
            ApplicationState = applicationState;
        }

        /// <summary>
        /// The current game state.
        /// </summary>
        public ApplicationState ApplicationState
        {
            get;
            private set;
        }
    }
}
