/*
 * A log writer that builds each event itself, records it through its own LogMessage, and then
 * passes it to BaseLogWriter formatted with this writer's ExceptionEventFormatter. Writing text
 * directly does nothing, and flushing goes to the base writer when one is attached.
 */
using System;

namespace Raltero.Utils.LogWriter
{
    [Serializable]
    public class ProxyLogWriter : AbstractLogWriter
    {
        protected ProxyLogWriter( string name, LogSeverity logSeverity )
            : base( name, logSeverity )
        {
            SetDefaultEventFormatter( new ExceptionEventFormatter( ) );
            OnLogEvent( LogWriterEventType.Opened );
        }

        internal ILogWriter BaseLogWriter { get; private set; }

        public override bool AutoFlush
        {
            get { return base.AutoFlush; }
        }

        public override void Flush()
        {
            if ( BaseLogWriter != null )
            {
                BaseLogWriter.Flush();
            }
        }

        protected override void WriteMessage( string message, LogSeverity logSeverity )
        {
        }

        protected override void LogMessage( Exception exception, string message, LogSeverity msgLevel )
        {
            // The result of the level check is stored in the event rather than stopping it here,
            // so every message reaches the base writer.
            bool log = ShouldLog( msgLevel );
            LoggedMessageEventArgs loggedMessage = new LoggedMessageEventArgs(
                Name, exception, message,
                msgLevel, DateTime.UtcNow, FindStackFrame( ), log );

            LogMessage( loggedMessage, null );
			
			if ( BaseLogWriter != null )
			{
				BaseLogWriter.LogMessage( loggedMessage, EventFormatter );
			}
        }

        public override void Close( )
        {
			// The base writer is detached before closing, so later messages and flushes no longer
			// reach it.
			BaseLogWriter = null;
            base.Close();
        }
    }
}
