using System;
using System.Collections.Generic;
using MiniJSON;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Json;

namespace Raltero.Api
{
    /// <summary>
    /// The type of the API event.
    /// </summary>
    public class AnalyticEventClass : NamedAuditItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AnalyticEventClass"/> class.
        /// </summary>
        /// <param name="eventClass">Event type.</param>
        public AnalyticEventClass(string eventClass) : base(eventClass)
        {
        }

        /// <summary>
        /// Various events about the game application, not necessarily about mobile events.
        /// </summary>
        public static readonly AnalyticEventClass Application = new AnalyticEventClass("Application");

        /// <summary>
        /// Error events. These will track various application errors. Most error events are not true errors
        /// but various application issues that we want to track but that do not affect the player. Things like
        /// reconciliation, failures, or other information are all tracked using error events.
        /// </summary>
        public static readonly AnalyticEventClass Error = new AnalyticEventClass("Error");

        /// <summary>
        /// Purchase events. Used to track items that have been purchased and token usage.
        /// </summary>
        public static readonly AnalyticEventClass Purchase = new AnalyticEventClass("Purchase");

        /// <summary>
        /// Login events for RALTERO App.
        /// </summary>
        public static readonly AnalyticEventClass Login = new AnalyticEventClass("Login");

        /// <summary>
        /// Events directly related to the engagement of a game.
        /// </summary>
        public static readonly AnalyticEventClass Game = new AnalyticEventClass("Game");

        /// <summary>
        /// Events directly related to an announcement on RALTERO App.
        /// </summary>
        public static readonly AnalyticEventClass Announcement = new AnalyticEventClass("Announcement");
    }

    /// <summary>
    /// Event types.
    /// </summary>
    public class AnalyticEventType : NamedAuditItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AnalyticEventType"/> class.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        public AnalyticEventType(string eventType) : base(eventType)
        {
        }
    }

    /// <summary>
    /// The type of verb used by the API event. For instance, your app may have a 'Open' verb
    /// in which each time the user opens a particular artifact, the open verb is called. Use
    /// the AnalyticEventVerb constants for normal verbs, but you are free to declare your own
    /// AnalyticEventVerb. Additionally, if your artifcat is show/hide you may want to utilitze
    /// the ShowVerb and HideVerb verbs.
    /// </summary>
    public class AnalyticEventVerb : NamedAuditItem 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AnalyticEventVerb"/> class.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        public AnalyticEventVerb(string eventType) : base(eventType)
        {
        }
         
        /// <summary>
        /// Shared instances for the common verbs. Each constructor argument goes to NamedAuditItem,
        /// and Serialize writes the verb's Name into the "verb" field.
        /// </summary>
        public static readonly AnalyticEventVerb Open = new AnalyticEventVerb("Open");
        public static readonly AnalyticEventVerb Start = new AnalyticEventVerb("Start");
        public static readonly AnalyticEventVerb On = new AnalyticEventVerb("On");
        public static readonly AnalyticEventVerb Close = new AnalyticEventVerb("Close");
        public static readonly AnalyticEventVerb Complete = new AnalyticEventVerb("Complete");
        public static readonly AnalyticEventVerb End = new AnalyticEventVerb("End");
        public static readonly AnalyticEventVerb Success = new AnalyticEventVerb("Success");
        public static readonly AnalyticEventVerb Off = new AnalyticEventVerb("Off");
        public static readonly AnalyticEventVerb Cancel = new AnalyticEventVerb("Cancel");
        public static readonly AnalyticEventVerb Error = new AnalyticEventVerb("Error");
        public static readonly AnalyticEventVerb Failed = new AnalyticEventVerb("Failed");
        /// <summary>
        /// From here on the field names carry a Verb suffix, but the string passed is the bare
        /// word, so PauseVerb is built from "Pause".
        /// </summary>
        public static readonly AnalyticEventVerb PauseVerb = new AnalyticEventVerb("Pause");
        public static readonly AnalyticEventVerb ResumeVerb = new AnalyticEventVerb("Resume");
        public static readonly AnalyticEventVerb ActivateVerb = new AnalyticEventVerb("Activate");
        public static readonly AnalyticEventVerb DisableVerb = new AnalyticEventVerb("Disable");
        public static readonly AnalyticEventVerb AddVerb = new AnalyticEventVerb("Add");
        public static readonly AnalyticEventVerb RemoveVerb = new AnalyticEventVerb("Remove");
        public static readonly AnalyticEventVerb CreateVerb = new AnalyticEventVerb("Create");
        public static readonly AnalyticEventVerb DestroyVerb = new AnalyticEventVerb("Destroy");
    }

    /// <summary>
    /// The core analytical event for the Raltero Application.
    /// </summary>
    public class AnalyticEvent : IJsonSerialization, IAnalyticEvent
    {
        /// <summary>
        /// Stays null until InternalEventData first touches it. Deserialize assigns the incoming
        /// dictionary as is, so its key comparer is whatever that dictionary was built with.
        /// </summary>
        private Dictionary<string, object> eventData;

        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AnalyticEvent"/> class.
        /// </summary>
        /// <param name="eventClass">Event Class</param>
        /// <param name="eventType">Event Type</param>
        /// <param name="eventVerb">Event Verb</param>
        /// <param name="eventData">Any extra event data to track with this event.</param>
        public AnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType, AnalyticEventVerb eventVerb,
            Dictionary<string, object> eventData)
        {
            // Only class and type are checked here. The verb is stored exactly as passed.
            Validation.CheckNotNull(eventClass, "eventClass");
            Validation.CheckNotNull(eventType, "eventType");

            EventClass = eventClass;
            EventType = eventType;
            EventVerb = eventVerb;
            // Stamped in UTC at construction. Deserialize later replaces it with the stored time.
            When = DateTime.UtcNow;

            // Copy each key value pair into our event data.
            if (eventData != null)
            {
                // Goes through Add, so each key is validated. A key repeated under the
                // case-insensitive comparer throws ArgumentException.
                Add(eventData);
            }
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AnalyticEvent"/> class.
        /// </summary>
        /// <param name="eventClass">Event Class</param>
        /// <param name="eventType">Event Type</param>
        public AnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType, AnalyticEventVerb eventVerb) : this(eventClass, eventType, eventVerb, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Api.AnalyticEvent"/> class.
        /// This defaults the eventVerb to Open.
        /// </summary>
        /// <param name="eventClass">Event Class</param>
        /// <param name="eventType">Event Type</param>
        public AnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType) : this(eventClass, eventType, AnalyticEventVerb.Open, null)
        {
        }

        /// <summary>
        /// When the event occurred, in UTC time.
        /// </summary>
        /// <value>The time.</value>
        public DateTime When
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the event class.
        /// </summary>
        /// <value>The event class.</value>
        public AnalyticEventClass EventClass
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the event verb.
        /// </summary>
        /// <value>The event verb.</value>
        public AnalyticEventVerb EventVerb
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the event type.
        /// </summary>
        /// <value>The event type.</value>
        public AnalyticEventType EventType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a copy of the event data for this analytic.
        /// </summary>
        /// <value>The event data.</value>
        public Dictionary<string, object> EventData
        {
            get
            {
                // Each call returns a fresh case-insensitive copy, so callers cannot change the
                // event's own keys. The values themselves are shared, not copied.
                return new Dictionary<string, object>(
                    InternalEventData, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Adds the specfied key/value pair to the extra data for this analytic.
        /// If the key already exists, an exception is thrown.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public void Add(string key, object value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key with case ignored. For
            // example, "GAMEID" after "gameId" throws.
            Validation.CheckString(key, "key");

            InternalEventData.Add(key, value);
        }

        /// <summary>
        /// Adds the specfied key/value pair to the extra data for this analytic overwriting any existing keys.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        protected internal void Set(string key, object value)
        {
            Validation.CheckString(key, "key");

            // The indexer replaces an existing value instead of throwing, unlike Add.
            InternalEventData[key] = value;
        }

        /// <summary>
        /// Add the specified event data to this analytic.
        /// </summary>
        public void Add(IEnumerable<KeyValuePair<string, object>> eventData)
        {
            Validation.CheckNotNull(eventData, "eventData");

            // Copy each key value pair into our event data.
            foreach (var pair in eventData)
            {
                // Pairs are added one at a time. A duplicate throws after the earlier pairs have
                // already been stored, leaving the data partly filled.
                Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Gets the name of the api event in the form of {eventClass}/{eventType}.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return string.Format("{0}/{1}", EventClass, EventType);
            }
        }

        /// <summary>
        /// Gets the name of the api event in the form of {eventClass}/{eventType}/{eventVerb}
        /// </summary>
        /// <value>The full name.</value>
        public string FullName
        {
            get
            {
                return string.Format("{0}/{1}/{2}", EventClass, EventType, EventVerb);
            }
        }

        /// <summary>
        /// Gets the 'protected' indexer of the dictionary.
        /// </summary>
        /// <value>The value.</value>
        /// <param name="key">Key.</param>
        protected object this[string key]
        {
            get
            {
                // Throws KeyNotFoundException when the key is missing. The subclass properties
                // write through the setter, which overwrites.
                return InternalEventData[key];
            }
            set
            {
                InternalEventData[key] = value;
            }
        }

        /// <summary>
        /// Gets a piece of data associated with the specified key.
        /// </summary>
        /// <value>The extra data.</value>
        /// <param name="key">Key.</param>
        public object this[string key, object defaultValue]
        {
            get
            {
                Validation.CheckString(key, "key");

                object value;
                if (!InternalEventData.TryGetValue(key, out value))
                {
                    // The default is used only when the key is absent. A key stored with a null
                    // value returns null, not the default.
                    value = defaultValue;
                }
                return value;
            }
        }

        /// <summary>
        /// Gets data associated with the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        public T GetData<T>(string key, T defaultValue)
        {
            Validation.CheckString(key, "key");

            object value;
            if (!InternalEventData.TryGetValue(key, out value))
            {
                value = defaultValue;
            }
            // For value types this is an unboxing cast, so the stored object must be exactly T. An
            // int read as float throws InvalidCastException, and a stored null read as a value
            // type throws NullReferenceException.
            return (T)value;
        }

        public T GetData<T>(string key)
        {
            return GetData(key, default(T));
        }

        public bool IsEventType(AnalyticEventType eventType)
        {
            return EventType == eventType;
        }

        /// <summary>
        /// Gets the internal event data, making sure it is never null.
        /// </summary>
        /// <value>The internal event data.</value>
        private Dictionary<string, object> InternalEventData
        {
            get
            {
                if (eventData == null)
                {
                    // Keys compare case-insensitively under the invariant culture.
                    eventData = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                }
                return eventData;
            }
        }
            
        #region IJsonSerialization implementation

        public Dictionary<string, object> Serialize()
        {
            var values = new Dictionary<string, object>();
            // "data" is the copied dictionary. "when" is stored as the DateTime itself, not as a
            // string.
            values["class"] = EventClass.Name;
            values["type"] = EventType.Name;
            values["verb"] = EventVerb.Name;
            values["data"] = EventData;
            values["when"] = When;

            return values;
        }

        public void Deserialize(Dictionary<string, object> values)
        {
            // Each name becomes a new instance, not the shared static field. Every key read here,
            // including "when", must be present, or the dictionary indexer throws
            // KeyNotFoundException.
            EventClass = new AnalyticEventClass(values["class"] as string);
            EventType = new AnalyticEventType(values["type"] as string);
            EventVerb = new AnalyticEventVerb(values["verb"] as string);
            // A "data" value that is not a Dictionary<string, object> yields null here, and
            // InternalEventData then starts an empty one. A decoded dictionary is copied so its
            // keys ignore case again.
            var data = values["data"] as Dictionary<string, object>;
            eventData = (data == null) ? null : new Dictionary<string, object>(data, StringComparer.InvariantCultureIgnoreCase);

            // A string timestamp is parsed and kept in UTC, and one that cannot be parsed falls
            // back to the current UTC time. Any non-string value goes to JsonEncoder.DecodeDateTime.
            var whenValue = values["when"] as string;
            if (whenValue != null)
            {
                DateTime parsed;
                if (DateTime.TryParse(whenValue, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out parsed))
                {
                    When = parsed;
                }
                else
                {
                    When = DateTime.UtcNow;
                }
            }
            else
            {
                When = JsonEncoder.DecodeDateTime(values["when"]);
            }
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Convert the dictionary to JSON for nicer output.
            var builder = new System.Text.StringBuilder();
            // The data copy is rendered with MiniJSON, giving a line like Analytic[FullName]:
            // {...}.
            builder.AppendFormat("Analytic[{0}]: {1}", FullName, Json.Serialize(EventData));
            return builder.ToString();
        }

        #endregion
    }
}
