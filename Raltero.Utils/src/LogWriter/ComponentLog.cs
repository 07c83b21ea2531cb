/*
 * Holds one process-wide log writer; setting a different writer, under a type lock, clears the
 * proxy cache and closes the old writer.
 */
using System;
using System.Collections.Generic;


namespace Raltero.Utils.LogWriter
{
	public static class ComponentLog
	{
		private static Dictionary<string, ILogWriter> proxyLogWriters = new Dictionary<string, ILogWriter>(StringComparer.InvariantCultureIgnoreCase);
		private static ILogWriter logWriter;
		
		public static ILogWriter ComponentLogWriter
		{
			set
			{
				lock (typeof(ComponentLog))
				{
					// Assigning the current writer again does nothing and does not close it.
					if (logWriter != value)
					{
						if (logWriter != null)
						{
							proxyLogWriters.Clear();
							logWriter.Close();
						}
						logWriter = value;
					}
				}
			}
		}
	}
}
