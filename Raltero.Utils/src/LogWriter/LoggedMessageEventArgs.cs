/*
 * Carries one log event between writers and formatters: category, message, optional exception,
 * severity, timestamp, the logging caller's stack frame and the sender's log decision. Every value
 * is set once by a constructor, and the public getters only read them.
 */
using System;
using System.Diagnostics;

namespace Raltero.Utils.LogWriter
{
    public class LoggedMessageEventArgs : EventArgs
    {
        /// <summary>
        /// The value is kept but there is no getter, so custom data cannot be read back.
        /// </summary>
        private object customEventData;

        /// <summary>
        /// Delegates to the full constructor with null custom data.
        /// </summary>
        public LoggedMessageEventArgs( string category, Exception logException, string message,
            LogSeverity logSeverity, DateTime timestamp, StackFrame stackFrame, bool isLogged )
            : this( category, logException, message, logSeverity, timestamp, stackFrame, isLogged, null )
        {
        }

        public LoggedMessageEventArgs( string category, Exception logException, string message,
            LogSeverity logSeverity, DateTime timestamp, StackFrame stackFrame, bool isLogged, object customEventData )
        {
            Category = category;
            LogException = logException;
            LogSeverity = logSeverity;
            Message = message;
            Timestamp = timestamp;
            StackFrame = stackFrame;
            IsLogged = isLogged;
            CustomEventData = customEventData;
        }

        /// <summary>
        /// Plain-message form: Category, StackFrame and LogException stay null, and severity Always
        /// keeps formatters off the stack-frame branch.
        /// </summary>
        public LoggedMessageEventArgs( string message )
        {
            Message = message;
            LogSeverity = LogSeverity.Always;
        }

        public string Category { get; private set; }

        public DateTime Timestamp { get; private set; }

        public string Message { get; private set; }

        public Exception LogException { get; private set; }

        public bool HasException
        {
            // An exception with a null message still counts here, and EventFormatter then writes
            // only the exception text.
            get { return LogException != null; }
        }

        public LogSeverity LogSeverity { get; private set; }

        private object CustomEventData
        {
            set { customEventData = value; }
        }

        /// <summary>
        /// Must be non-null whenever an exception is attached or the severity is neither Always nor
        /// Info, since EventFormatter calls GetMethod on it.
        /// </summary>
        public StackFrame StackFrame { get; private set; }

        /// <summary>
        /// Holds the sender's ShouldLog result; ProxyLogWriter builds events even when it is false.
        /// </summary>
        public bool IsLogged { get; private set; }
    }
}
