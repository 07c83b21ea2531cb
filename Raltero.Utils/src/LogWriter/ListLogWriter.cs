/*
 * Keeps logged events in memory instead of writing them, so they can be replayed into another
 * writer later. LogMessage stores each event as it is, and WriteLine wraps raw text in an event.
 * Replay forwards the events in insertion order and then empties the buffer, while Close discards
 * them.
 */
using System;
using System.Collections.Generic;

namespace Raltero.Utils.LogWriter
{
    [Serializable]
    public sealed class ListLogWriter : AbstractLogWriter
    {
        /// <summary>
        /// This field is not serialized, so a deserialized writer starts empty and EventList
        /// recreates the list on first use.
        /// </summary>
        [ NonSerialized ]
        private List<LoggedMessageEventArgs> events;

        public ListLogWriter( string name )
            : base( name )
        {
            OnLogEvent( LogWriterEventType.Opened );
        }

        protected override void WriteMessage( string message, LogSeverity logSeverity )
        {
        }

        public override void WriteLine( string message )
        {
            LogMessage( new LoggedMessageEventArgs( message ), null );
        }

        private List<LoggedMessageEventArgs> EventList
        {
            get { return events ?? ( events = new List<LoggedMessageEventArgs>( ) ); }
        }

        public void Replay( ILogWriter logWriter )
        {
            foreach ( LoggedMessageEventArgs e in EventList )
            {
                // Events with no category go out as raw lines, and the rest go through the target
                // writer's own formatter.
                if ( e.Category != null )
                {
                    logWriter.LogMessage( e, logWriter.EventFormatter );
                }
                else
                {
                    logWriter.WriteLine( e.Message );
                }
            }
            Clear( );
        }

        private void Clear()
        {
            if ( events != null )
			{
				events.Clear();
			}
        }
		
        public override void LogMessage( LoggedMessageEventArgs loggedMessage, IEventFormatter formatter )
        {
            EventList.Add( loggedMessage );
        }

        public override void Close( )
        {
			Clear();
        }
    }
}
