namespace Raltero.Metrics
{
    using System;
    using System.Collections.Generic;
    using Utils;

    /// <summary>
    /// A game event as its handlers see it: its metric path and its properties by name.
    /// </summary>
    public class GameEventArgs : EventArgs
    {
        public GameEventArgs(IGameEvent gameEvent)
        {
            this.GameEvent = Validation.CheckNotNull(gameEvent, "gameEvent");
        }

        public IGameEvent GameEvent { get; private set; }

        public string GameEventMetricPath
        {
            get { return this.GameEvent.GameEventMetricPath; }
        }

        public IEnumerable<string> PropertyNames
        {
            get { return this.GameEvent.Properties.Keys; }
        }

        public IGameEventProperty this[string propertyName]
        {
            get { return this.GameEvent.Properties[propertyName]; }
        }
    }
}
