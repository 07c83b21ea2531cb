/*
 * A log writer that buffers bytes in memory, adding the optional delimiter after each write, and
 * rewrites the whole buffer through FileIOHelper on Flush. Flush also runs after every write when
 * auto-flush is on, and on Close. Log messages arrive through WriteMessage as UTF-8 text.
 */
using System;
using System.Collections.Generic;

using System.Text;


namespace Raltero.Utils.LogWriter
{
	[Serializable]
	public class DataLogWriter : AbstractLogWriter
	{
		private IList<byte> dataToWrite;
		string filePath;
		/// <summary>
		/// Set by each write and cleared after a flush, so Flush touches the disk only when new
		/// data was added.
		/// </summary>
		bool shouldFlush;
		byte? dataDelimiter;
		bool autoFlush;

		public DataLogWriter(string name, string filePath, byte? delimiter = null, bool autoFlush = false)
			: base(name, DefaultLogLevel) 
		{
			dataToWrite = new List<byte>();
			this.filePath = filePath;
			this.autoFlush = autoFlush;
			OnLogEvent(LogWriterEventType.Opened);
			shouldFlush = false;
			if(delimiter != null )
			{
				dataDelimiter = delimiter;
			}
		}

		public override bool AutoFlush
		{
			get { return autoFlush; }
		}

		public void WriteData(byte[] data)
		{
			foreach(byte b in data)
			{
				dataToWrite.Add(b);
			}

			if(dataDelimiter != null)
			{
				dataToWrite.Add((byte)dataDelimiter);
			}

			shouldFlush = true;
			if (AutoFlush)
			{
				Flush();
			}
		}

		public void WriteData(string message)
		{
			byte[] data = Encoding.UTF8.GetBytes(message);
			WriteData(data);
		}

		public override void Flush()
		{
			if(shouldFlush)
			{
				byte[] fileBytesToWrite = new byte[dataToWrite.Count];
				dataToWrite.CopyTo(fileBytesToWrite, 0);
				FileIOHelper.WriteFile(filePath, fileBytesToWrite);
				
				shouldFlush = false;
			}
		}

		protected override void WriteMessage(string message, LogSeverity logSeverity)
		{
			WriteData(message);
		}

		public override void Close()
		{
			Flush();
		}
	}
}
