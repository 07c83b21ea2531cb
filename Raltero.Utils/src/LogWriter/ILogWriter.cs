/*
 * Declares log writers, which have a name, an enabled flag, a base severity and an event formatter
 * and can flush and close. It also declares the numeric severity levels and the create, open and
 * close events of a writer.
 */
using System;

namespace Raltero.Utils.LogWriter
{
	/// <summary>
	/// Numeric levels of LogSeverity, lowest first.
	/// </summary>
	public enum SeverityLevel
	{
		/// <summary>
		/// Levels are spaced 100 apart and grow with severity, so Audit ranks above Error and
		/// Catastrophic is highest.
		/// </summary>
		Trace = 0,
		Debug = 100,
		Info = 200,
		Warning = 300,
		Error = 400,
		Audit = 500,
		SecurityAlert = 600,
		Catastrophic = 700
	}

	public enum LogWriterEventType
	{
		Create,
		Opened,
		Closed
	}

	public interface IEventFormatter
	{
		string FormatEvent(LoggedMessageEventArgs loggedMessage);
	}

	public interface ILogWriter
	{
		string Name { get; }

		bool Enabled { get; set; }

		LogSeverity BaseSeverity { get; set; }

		IEventFormatter EventFormatter { get; }

		void Log(string message, LogSeverity msgLevel);

		void LogDebug(string message);

		void LogWarning(string message);

		void LogError(string message);

		void LogMessage(LoggedMessageEventArgs loggedMessage, IEventFormatter formatter);

		void WriteLine(string message);

		void Flush();

		void Close();
	}
}
