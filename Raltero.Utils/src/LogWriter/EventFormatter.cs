/*
 * Renders one logged event as a single text line. FormatEvent picks one of four layouts: an
 * exception with a message, an exception alone, a short form for Info and Always, or a long form
 * that names the severity and the calling type and method taken from the event's stack frame.
 * Exception text always comes from the virtual FormatException, so subclasses can change only that
 * part. Timestamps are shown in local time, and all text uses the current culture.
 */
using System;
using System.Diagnostics;

using System.Threading;
using System.Globalization;

namespace Raltero.Utils.LogWriter
{
    public class EventFormatter : IEventFormatter
    {
        public EventFormatter()
        {
        }

        /// <summary>
        /// Default exception text is the exception's type and message, e.g. "System.IO.IOException:
        /// disk full"; this version ignores the severity but still receives it for overrides.
        /// </summary>
        protected virtual string FormatException( Exception exception, LogSeverity logSeverity )
        {
            return string.Format( CultureInfo.CurrentCulture, "{0}: {1}",
                exception.GetType(), exception.Message );
        }

        public string FormatEvent( LoggedMessageEventArgs loggedMessage )
        {
            string formattedMessage;
            // The id comes from the thread running FormatEvent, which matches the logging thread
            // only when formatting happens on that thread.
            int threadId = Thread.CurrentThread.ManagedThreadId;

            if ( loggedMessage.HasException )
            {
                if ( loggedMessage.Message != null )
                {
                    // Example: "[local time] Net [7] - Error: Ns.Cls.Run: copy failed
                    // (System.IO.IOException: disk full)".
                    formattedMessage = string.Format( CultureInfo.CurrentCulture, "[{0}] {1} [{2}] - {3}: {4}.{5}: {6} ({7})",
                        loggedMessage.Timestamp.ToLocalTime(), loggedMessage.Category, threadId,
                        loggedMessage.LogSeverity, loggedMessage.StackFrame.GetMethod().DeclaringType.FullName,
                        loggedMessage.StackFrame.GetMethod().Name,
                        loggedMessage.Message, FormatException( loggedMessage.LogException, loggedMessage.LogSeverity ) );
                }
                else
                {
                    formattedMessage = string.Format( CultureInfo.CurrentCulture, "[{0}] {1} [{2}] - {3}: {4}.{5}: {6}",
                        loggedMessage.Timestamp.ToLocalTime(), loggedMessage.Category, threadId,
                        loggedMessage.LogSeverity, loggedMessage.StackFrame.GetMethod().DeclaringType.FullName,
                        loggedMessage.StackFrame.GetMethod().Name,
                        FormatException( loggedMessage.LogException, loggedMessage.LogSeverity ) );
                }
            }
            else if ( loggedMessage.LogSeverity == LogSeverity.Always || loggedMessage.LogSeverity == LogSeverity.Info )
            {
                // Severity is compared by level through LogSeverity's == operator, and this short
                // form never touches the stack frame.
                formattedMessage = string.Format( CultureInfo.CurrentCulture, "[{0}] {1} [{2}]: {3}",
                    loggedMessage.Timestamp.ToLocalTime(), loggedMessage.Category, threadId, loggedMessage.Message );
            }
            else
            {
                // The long form needs a non-null StackFrame whose method has a declaring type.
                formattedMessage = string.Format( CultureInfo.CurrentCulture, "[{0}] {1} [{2}] - {3}: {4}.{5}: {6}",
                    loggedMessage.Timestamp.ToLocalTime(), loggedMessage.Category, threadId,
                    loggedMessage.LogSeverity, loggedMessage.StackFrame.GetMethod().DeclaringType.FullName,
                    loggedMessage.StackFrame.GetMethod().Name,
                    loggedMessage.Message );
            }

            return formattedMessage;
        }
    }
}
