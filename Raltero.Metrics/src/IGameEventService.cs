namespace Raltero.Metrics
{
    using System;

    /// <summary>
    /// Fans game events out to every registered handler. The metric service uses it to see all
    /// events.
    /// </summary>
    public interface IGameEventService
    {
        /// <summary>
        /// Called by the mechanism that fires off the event.  In other words,
        /// this is automatically called when a game event is fired
        /// </summary>
        /// <param name="gameEvent">
        /// The game event which needs to be processed
        /// </param>
        void HandleGameEvent(IGameEvent gameEvent);

        /// <summary>
        /// Used to hook up other services (or objects really) so that they can
        /// receive the game events
        /// </summary>
        /// <param name="handler">
        /// The object that needs to receive the game events
        /// </param>
        void RegisterAllGameEventsHandler(EventHandler<GameEventArgs> handler);

        /// <summary>
        /// Used to remove a particular object from the game event handling loop
        /// </summary>
        /// <param name="handler">The object that no longer needs to receive the game events</param>
        void UnregisterAllGameEventsHandler(EventHandler<GameEventArgs> handler);
    }
}
