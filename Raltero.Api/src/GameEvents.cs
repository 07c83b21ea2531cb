using UnityEngine;

using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Diagnostics;
using Raltero.Utils.Json;

namespace Raltero.Api
{
    /// <summary>
    /// Event types for game events.
    /// </summary>
    public static class GameEventTypes
    {
        /// <summary>
        /// The game play event type.
        /// </summary>
        public static readonly AnalyticEventType Play = new AnalyticEventType("Play");

        /// <summary>
        /// The game resume event type. This is called when the player resumes a suspended
        /// game. For instance, if a player suspends a slot machine and
        /// later picks up where they left off, it is called a resume and not a new play.
        /// </summary>
        public static readonly AnalyticEventType Resume = new AnalyticEventType("Resume");

        /// <summary>
        /// The game play/wager event type.
        /// </summary>
        public static readonly AnalyticEventType Wager = new AnalyticEventType("Wager");

        /// <summary>
        /// The game play/result event type.
        /// </summary>
        public static readonly AnalyticEventType Result = new AnalyticEventType("Result");

        /// <summary>
        /// Fired when a player engages the autospin feature.
        /// </summary>
        public static readonly AnalyticEventType AutoSpin = new AnalyticEventType("AutoSpin");

        /// <summary>
        /// Fired when a player engages a mini-game.
        /// </summary>
        public static readonly AnalyticEventType MiniGame = new AnalyticEventType("MiniGame");

        /// <summary>
        /// Fired when a custom analytic happens.
        /// </summary>
        public static readonly AnalyticEventType Custom = new AnalyticEventType("Custom");

        /// <summary>
        /// Fired when a player engages some sort of special user spin configuration, such as turbo mode,
        /// suppress animations, etc.
        /// </summary>
        public static readonly AnalyticEventType UserSpinConfig = new AnalyticEventType("UserSpinConfig");

        /// <summary>
        /// Fired when a player engages the paytable.
        /// </summary>
        public static readonly AnalyticEventType Paytable = new AnalyticEventType("Paytable");

        /// <summary>
        /// Fired periodically while the player is playing a game.
        /// </summary>
        public static readonly AnalyticEventType PlayTime = new AnalyticEventType("PlayTime");
    }

    /// <summary>
    /// Represents a generic game related analytic event.
    /// </summary>
    public class GameAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.GameAnalytic"/> class.
        /// </summary>
        /// <param name="gameId">Game identifier</param>
        /// <param name="eventType">The type of Game event to track</param>
        /// <param name="eventVerb">The verb associated with the game track</param>
        public GameAnalytic(string gameId, AnalyticEventType eventType, AnalyticEventVerb eventVerb) : base(AnalyticEventClass.Game, eventType, eventVerb)
        {
            // The base constructor runs first, so a bad gameId throws only after the base event
            // has been built.
            Validation.CheckString(gameId, "gameId");

            GameId = gameId;
        }

        public string GameId
        {
            get
            {
                // Read back from the event data, so the property reflects whatever is stored under
                // "gameId", matched without regard to case.
                return GetData<string>("gameId", null);
            }
            private set
            {
                // Written through the overwriting indexer. A later Add("gameId", ...) then throws
                // as a duplicate.
                this["gameId"] = value;
            }
        }
    }

    /// <summary>
    /// Game stats event.. Fires when game posts better stats.
    /// This will be fired after the GameStartedEvent event and could happen multiple times
    /// during a game play session.
    /// </summary>
    public class GameStatsAnalyticEvent : GameAnalytic
    {
        /// <summary>
        /// statsCollector is not checked here. The verb is always Complete, and the four statistics
        /// land under "min", "max", "mean" and "stddev".
        /// </summary>
        public GameStatsAnalyticEvent(string gameId, AnalyticEventType eventType, IStatsCollector statsCollector) : base(gameId, eventType, AnalyticEventVerb.Complete)
        {
            // Each statistic is narrowed to float, keeping about seven significant digits.
            Min = (float)statsCollector.Min;
            Max = (float)statsCollector.Max;
            Mean = (float)statsCollector.Mean;
            StandardDeviation = (float)statsCollector.StandardDeviation;
        }

        /// <summary>
        /// Gets the minimum value in the results set
        /// </summary>
        /// <value>The minimum.</value>
        public float Min
        {
            get
            {
                // GetData<float> unboxes, so the stored value must be a float. The private setters
                // below always store one.
                return GetData<float>("min", 0f);
            }
            private set
            {
                this["min"] = value;
            }
        }
           
        /// <summary>
        /// Gets the maximum value in the results set
        /// </summary>
        /// <value>The max.</value>
        public float Max
        {
            get
            {
                return GetData<float>("max", 0f);
            }
            private set
            {
                this["max"] = value;
            }
        }

        /// <summary>
        /// Gets the mean of the results thus far
        /// </summary>
        /// <value>The mean.</value>
        public float Mean
        {
            get
            {
                return GetData<float>("mean", 0f);
            }
            private set
            {
                this["mean"] = value;
            }
        }

        /// <summary>
        /// Gets the standard deviation of the results thus far.
        /// </summary>
        /// <value>The standard deviation.</value>
        public float StandardDeviation
        {
            get
            {
                return GetData<float>("stddev", 0f);
            }
            private set
            {
                this["stddev"] = value;
            }
        }
    }
}
