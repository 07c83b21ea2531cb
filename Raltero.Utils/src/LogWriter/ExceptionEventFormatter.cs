/*
 * Chooses how much exception detail to show by severity. Up to Warning level it lists the type and
 * message of each nested exception; above Warning it uses the exception's full ToString, which
 * includes stack traces.
 */
using System;

namespace Raltero.Utils.LogWriter
{
    public class ExceptionEventFormatter : EventFormatter
    {
        public ExceptionEventFormatter()
        {
        }

        protected static string GetExceptionMessages( Exception exception )
        {
            string status = exception.GetType().ToString() + ": " + exception.Message;
            if ( exception.InnerException != null )
            {
                // Each inner exception is added on a new line indented by a tab, below its outer
                // exception.
                status += "\n" + "\t" + GetExceptionMessages( exception.InnerException );
            }
            return status;
        }

        protected override string
            FormatException( Exception exception, LogSeverity logSeverity )
        {
			if ( !( logSeverity > LogSeverity.Warning ) )
			{
				return GetExceptionMessages( exception );
			}
			else
			{
				return exception.ToString( );
			}
        }
    }
}
