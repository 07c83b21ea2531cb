/*
 * A proxy log writer with a fixed placeholder name and, by default, the default log level. Default
 * is a single shared instance created along with the class.
 */
using System;

namespace Raltero.Utils.LogWriter
{
    [Serializable]
    public sealed class NullLogWriter : ProxyLogWriter
    {
        public NullLogWriter()
            : this( "(logwriter/null)", AbstractLogWriter.DefaultLogLevel )
        {
        }

        public NullLogWriter( string name, LogSeverity baseSeverity )
            : base( name, baseSeverity )
        {
            OnLogEvent( LogWriterEventType.Opened );
        }

        public static readonly NullLogWriter Default = new NullLogWriter( );
    }
}
