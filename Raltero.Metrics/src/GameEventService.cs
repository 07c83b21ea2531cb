/*
 * Lets handlers subscribe to every game event. HandleGameEvent wraps each event in a new
 * GameEventArgs and fires the handler chain through EventHelpers.FireEvent.
 */
namespace Raltero.Metrics
{
    using System;
    using Utils.Events;

    /// <summary>
    /// Hands every game event to the handlers registered for all events.
    /// </summary>
    public class GameEventService : IGameEventService
    {
        private EventHandler<GameEventArgs> allGameEventsHandlers;

        public void HandleGameEvent(IGameEvent gameEvent)
        {
            EventHelpers.FireEvent(this.allGameEventsHandlers, this, new GameEventArgs(gameEvent));
        }

        public void RegisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            // Registering a handler twice makes it run twice per event; unregistering removes one
            // occurrence.
            this.allGameEventsHandlers += handler;
        }

        public void UnregisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            this.allGameEventsHandlers -= handler;
        }
    }
}
