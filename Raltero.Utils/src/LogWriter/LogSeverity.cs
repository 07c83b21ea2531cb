/*
 * A named severity that carries an integer level. Comparison, equality and hashing look only at
 * the level, so different names at the same level count as equal: Exception equals Warning, and
 * Security Pass equals Security Fail. The predefined instances take their levels from
 * SeverityLevel, and Always uses level 1000. ToString returns the name.
 */
using System;

namespace Raltero.Utils.LogWriter
{
	[Serializable]
	public class LogSeverity
    {
        private string name;
        private int level;

        /// <summary>
        /// This constructor leaves the name null and the level 0.
        /// </summary>
        public LogSeverity()
        {
        }

        public LogSeverity( string name, int level )
        {
			this.name = name;
			this.level = level;
        }

        public LogSeverity( string name, SeverityLevel level )
        {
			this.name = name;
			this.level = (int) level;
        }
		
        public static readonly LogSeverity Trace = new LogSeverity( "Trace", SeverityLevel.Trace );
        public static readonly LogSeverity Debug = new LogSeverity( "Debug", SeverityLevel.Debug );
        public static readonly LogSeverity Info = new LogSeverity( "Info", SeverityLevel.Info );
        public static readonly LogSeverity Warning = new LogSeverity( "Warning", SeverityLevel.Warning );
        /// <summary>
        /// This shares Warning's level, so every level check treats it exactly as Warning.
        /// </summary>
        public static readonly LogSeverity Exception = new LogSeverity("Exception", SeverityLevel.Warning );
        public static readonly LogSeverity Error = new LogSeverity("Error", SeverityLevel.Error );
        public static readonly LogSeverity Audit = new LogSeverity( "Audit", SeverityLevel.Audit );
        /// <summary>
        /// Pass and Fail share one level, so they compare equal.
        /// </summary>
        public static readonly LogSeverity SecurityPass = new LogSeverity( "Security Pass", SeverityLevel.SecurityAlert );
        public static readonly LogSeverity SecurityFail = new LogSeverity( "Security Fail", SeverityLevel.SecurityAlert );
        public static readonly LogSeverity Catastrophic = new LogSeverity("Catastrophic", SeverityLevel.Catastrophic );

        // Always is used for messages written without a log level.
        public static readonly LogSeverity Always = new LogSeverity( "Message", 1000 );

        private static readonly LogSeverity[] logSeverityLookup = new LogSeverity[ ] { 
			Trace, Debug, Info, Warning, Exception, Error, Audit, 
            SecurityPass, SecurityFail, Catastrophic, Always  };

        /// <summary>
        /// This conversion also makes == between two LogSeverity values bind to the (LogSeverity,
        /// int) operator, so those comparisons test levels, not references.
        /// </summary>
        public static implicit operator int( LogSeverity ls )
        {
            return ls.level;
        }

        /// <summary>
        /// The left operand must not be null, because its level is read directly.
        /// </summary>
        public static bool operator==( LogSeverity logSeverity, int level )
        {
            return logSeverity.level == level;
        }

        public static bool operator!=( LogSeverity logSeverity, int level )
        {
            return logSeverity.level != level;
        }

        /// <summary>
        /// Against a SeverityLevel the enum value is cast to int, so mixed comparisons use the same
        /// scale as the levels.
        /// </summary>
        public static bool operator>( LogSeverity logSeverity, SeverityLevel level )
        {
            return logSeverity.level > (int)level;
        }

        public static bool operator<( LogSeverity logSeverity, SeverityLevel level )
        {
            return logSeverity.level < (int)level;
        }

        public static bool operator>( LogSeverity logSeverity, LogSeverity other )
        {
            return logSeverity.level > other.level;
        }

        public static bool operator<( LogSeverity logSeverity, LogSeverity other )
        {
            return logSeverity.level < other.level;
        }

        public static bool operator>=( LogSeverity logSeverity, LogSeverity other )
        {
            return logSeverity.level >= other.level;
        }

        public static bool operator<=( LogSeverity logSeverity, LogSeverity other )
        {
            return logSeverity.level <= other.level;
        }

        public override string ToString( )
        {
            return name;
        }
		
		/// <summary>
		/// The hash is the level, which matches Equals, so equal severities hash alike.
		/// </summary>
		public override int GetHashCode()
        {
            return level;
        }

        public override bool Equals(object obj)
        {
            // do not delete, this assures we use LogSeverity == for checking equality
			if (obj == null || !(obj is LogSeverity))
				return false;
			// The cast right side converts to int, so this compares levels;
			// Exception.Equals(Warning) returns true.
			return this == (LogSeverity)obj;
		}
		
        public int Level
        {
            get
            {
                return level;
            }
        }
    }
}
