using System;

using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Json;

namespace Raltero.Api
{
    /// <summary>
    /// Various application events.
    /// </summary>
    public static class ErrorEventTypes
    {
        /// <summary>
        /// The exception.
        /// </summary>
        public static readonly AnalyticEventType Exception = new AnalyticEventType("Exception");

        /// <summary>
        /// The message.
        /// </summary>
        public static readonly AnalyticEventType Message = new AnalyticEventType("Message");
    }

    /// <summary>
    /// Represents an error message on the client that is reported to the analytics server.
    /// </summary>
    public class ErrorMessageAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.ErrorMessageAnalytic"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public ErrorMessageAnalytic(string message) : this(ErrorEventTypes.Message, message)
        {
            Validation.CheckString(message, "message");

            Message = message;
        }

        /// <summary>
        /// The class is always Error and the verb always Complete. The message is written through
        /// the overwriting indexer under "message".
        /// </summary>
        protected ErrorMessageAnalytic(AnalyticEventType eventType, string message) : base(AnalyticEventClass.Error, eventType, AnalyticEventVerb.Complete)
        {
            Validation.CheckString(message, "message");

            Message = message;
        }

        public string Message
        {
            get
            {
                return GetData<string>("message", null);
            }
            private set
            {
                this["message"] = value;
            }
        }
    }

    /// <summary>
    /// Represents a .NET exception that is reported to the analytics server.
    /// </summary>
    public class ExceptionAnalytic : ErrorMessageAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.ExceptionAnalytic"/> class.
        /// </summary>
        /// <param name="ex">Ex.</param>
        public ExceptionAnalytic(Exception ex): this("Unexpected Exception", ex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Api.ExceptionAnalytic"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        public ExceptionAnalytic(string message, Exception ex) : base(ErrorEventTypes.Exception, message)
        {
            // ex is checked only after the base constructor has stored the message. The exception
            // object itself goes into the event data under "exception".
            Validation.CheckNotNull(ex, "ex");

            Exception = ex;
        }

        public Exception Exception
        {
            get
            {
                // Null when no exception is stored.
                return GetData<Exception>("exception", null);
            }
            private set
            {
                this["exception"] = value;
            }
        }
    }
}
