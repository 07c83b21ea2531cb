using System;
using System.Diagnostics;

namespace Raltero.Utils.LogWriter
{
	using Events;

	/// <summary>
	/// Listener fields are non-serialized, so a deserialized writer starts with no subscribers.
	/// </summary>
	[Serializable]
	public abstract class AbstractLogWriter : ILogWriter, IDisposable
	{
		private bool autoFlush = false;
		/// <summary>
		/// This field is static, so lifecycle listeners are shared by all writers.
		/// </summary>
		private static EventHandler<LogWriterEventArgs> logWriterListeners;
		private static IEventFormatter defaultEventFormatter;
		private IEventFormatter eventFormatter;
		[NonSerialized]
		private EventHandler<LoggedMessageEventArgs> loggedEventListeners;
		[NonSerialized]
		private EventHandler<LoggedMessageEventArgs> allEventListeners;

		#region Constructors
		protected AbstractLogWriter()
		{
			Enabled = true;
		}

		protected AbstractLogWriter(string name)
			: this(name, DefaultLogLevel, null)
		{
		}

		protected AbstractLogWriter(string name, LogSeverity baseLogSeverity)
			: this(name, baseLogSeverity, null)
		{
		}

		/// <summary>
		/// Severities above Error are clamped down to Error. A writer can therefore never filter
		/// out errors.
		/// </summary>
		protected AbstractLogWriter(string name, LogSeverity baseSeverity, IEventFormatter eventFormatter)
		{
			Enabled = true;
			Name = name;
			
			// Check to make sure we aren't going to log less info than we can log
			if (baseSeverity > SeverityLevel.Error)
			{
				//Fallback to error
				baseSeverity = LogSeverity.Error;
            }
			BaseSeverity = baseSeverity;
			this.eventFormatter = eventFormatter;
			
		}
		#endregion

		#region Properties
		public static IEventFormatter DefaultEventFormatter
		{
			get
			{
				// Locks on the type so that only one shared default formatter is created.
				lock (typeof(AbstractLogWriter))
				{
					if (defaultEventFormatter == null)
					{
						defaultEventFormatter = new ExceptionEventFormatter();
					}
				}
				return defaultEventFormatter;
			}
		}

		public static LogSeverity DefaultLogLevel
		{
			get { return LogSeverity.Info; }
		}

		public virtual LogSeverity BaseSeverity { get; set; }

		public virtual IEventFormatter EventFormatter
		{
			get
			{
				lock (this)
				{
					if (eventFormatter == null)
					{
						eventFormatter = DefaultEventFormatter;
					}
				}
				return eventFormatter;
			}
		}

		public bool Enabled { get; set; }

		public string Name { get; private set; }

		public virtual bool AutoFlush
		{
			get { return autoFlush; }
		}
		#endregion

		#region Methods

		public void Log(string message, LogSeverity msgLevel)
		{
			LogMessage(null, message, msgLevel);
		}

		public void LogWarning(string message)
		{
			LogMessage(null, message, LogSeverity.Warning);
		}

		public void LogDebug(string message)
		{
			LogMessage(null, message, LogSeverity.Debug);
		}

		public void LogError(string message)
		{
			LogMessage(null, message, LogSeverity.Error);
		}

		/// <summary>
		/// The message is written and loggedEventListeners fire only when it is logged and passes
		/// ShouldLog. allEventListeners fire for every message.
		/// </summary>
		public virtual void LogMessage(LoggedMessageEventArgs loggedMessage, IEventFormatter formatter)
		{
			if (loggedMessage.IsLogged && ShouldLog(loggedMessage.LogSeverity))
			{
				if (formatter == null)
				{
					formatter = this.EventFormatter;
				}
				WriteMessage(formatter.FormatEvent(loggedMessage), loggedMessage.LogSeverity);

				if (loggedEventListeners != null)
				{
					EventHelpers.FireEvent(loggedEventListeners, this, loggedMessage);
				}
			}

			if (allEventListeners != null)
			{
				EventHelpers.FireEvent(allEventListeners, this, loggedMessage);
			}

		}

		/// <summary>
		/// Always severity bypasses the ShouldLog filter entirely, because WriteMessage is called
		/// directly.
		/// </summary>
		public virtual void WriteLine(string message)
		{
			WriteMessage(message, LogSeverity.Always);
		}

		public virtual void Flush()
		{
			// Implementers use this method to flush writing data immediately
		}
		
		public virtual void Close()
		{
			OnLogEvent(LogWriterEventType.Closed);
		}
		
		protected void SetDefaultEventFormatter(IEventFormatter eventFormatter)
		{
			this.eventFormatter = eventFormatter;
		}
		#endregion

		#region Private and protected Methods
		protected void OnLogEvent(LogWriterEventType eventType)
		{
			if (logWriterListeners != null)
			{
				EventHelpers.FireEvent(logWriterListeners, this, new LogWriterEventArgs(this, eventType));
			}
		}

		protected abstract void WriteMessage(string message, LogSeverity logSeverity);

		/// <summary>
		/// ShouldLog is evaluated here and again in LogMessage. A change to Enabled or BaseSeverity
		/// in between can give different answers.
		/// </summary>
		protected virtual void LogMessage(Exception exception, string message, LogSeverity msgLevel)
		{
			bool isLogged = ShouldLog(msgLevel);

			LogMessage(
				new LoggedMessageEventArgs(Name, exception, message, msgLevel, DateTime.UtcNow, FindStackFrame(), isLogged), null);
		}

		protected virtual bool ShouldLog(LogSeverity msgLevel)
		{
			return Enabled && (msgLevel >= BaseSeverity);
		}

		/// <summary>
		/// Returns the first caller frame in a Raltero namespace outside the logging code. If none
		/// is found, it falls back to the outermost frame.
		/// </summary>
		protected virtual StackFrame FindStackFrame()
		{
			var stackTrace = new StackTrace();
			int stackFrameCount = 2;
			// First frame will be within this function, second will be logger writer that called it.  We are interested starting at the third frame.
			while (stackFrameCount < stackTrace.FrameCount)
			{				
				var stackFrame = new StackFrame(stackFrameCount++);
				if (stackFrame.GetMethod().DeclaringType != null &&
						stackFrame.GetMethod().DeclaringType.Namespace != null &&
						// Don't log our logWriter interface
						!stackFrame.GetMethod().DeclaringType.Namespace.Equals(typeof(ILogWriter).Namespace) &&
						stackFrame.GetMethod().DeclaringType.Namespace.StartsWith("Raltero") &&
						// Don't log a component exception or our internal logging methods 
						!stackFrame.GetMethod().DeclaringType.Name.Equals("ComponentException") &&
						!stackFrame.GetMethod().Name.StartsWith("Log") &&
						// don't log ourselves
						!stackFrame.GetMethod().Name.StartsWith("_Log") &&
						!stackFrame.GetMethod().Name.StartsWith("WriteLog") &&
						!stackFrame.GetMethod().Name.StartsWith("InternalLog"))
				{
					return stackFrame;
				}
			}
			//We didn't find a good stack frame to log, so likely this was your log message.  Put application in log message.				
			return new StackFrame(stackTrace.FrameCount - 1);
		}

		/// <summary>
		/// Close runs only on explicit disposal. The finalizer path touches no other objects.
		/// </summary>
		protected virtual void Dispose(bool isDirectDispose)
		{
			lock (this)
			{
				if (isDirectDispose)
				{
					Close();
				}
			}
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~AbstractLogWriter()
		{
			Dispose(false);
		}
		#endregion
	}
}
