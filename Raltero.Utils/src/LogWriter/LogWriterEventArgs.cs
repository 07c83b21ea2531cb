/*
 * Event data that pairs the log writer raising an event with the event's type; both values are
 * fixed at construction.
 */
using System;

namespace Raltero.Utils.LogWriter
{
    public class LogWriterEventArgs : EventArgs
    {
        private readonly LogWriterEventType eventType;
        private readonly ILogWriter logWriter;

        public LogWriterEventArgs( ILogWriter logWriter, LogWriterEventType eventType )
        {
            this.logWriter = logWriter;
            this.eventType = eventType;
        }
    }
}
