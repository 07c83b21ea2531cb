/*
 * Log writer that sends messages to the Unity console, choosing Log, LogWarning or LogError from
 * the severity level. Flush and Close have empty bodies, so nothing is held between writes.
 */
namespace Raltero.Api
{
    using System;

    using Raltero.Utils;
    using Raltero.Utils.LogWriter;
    using UnityEngine;

    /// <summary>
    /// Log writer to send messages to Unity console
    /// </summary>
    [Serializable]
    public class UnityDebugLogWriter : AbstractLogWriter
    {
        /// <summary>
        /// Without an explicit severity the writer starts at Debug.
        /// </summary>
        public UnityDebugLogWriter(string name) : base(name, LogSeverity.Debug)
        {
            OnLogEvent(LogWriterEventType.Create);
        }

        public UnityDebugLogWriter(string name, LogSeverity logSeverity) : base(name, logSeverity)
        {
            OnLogEvent(LogWriterEventType.Create);
        }

        public override void Flush()
        {
        }

        protected override void WriteMessage(string message, LogSeverity logSeverity)
        {
            // Levels up to Info go to Log, levels above Info and below Error go to LogWarning, and
            // Error or higher go to LogError.
            if (logSeverity.Level <= MaxInfoLevel)
            {
                Debug.Log(message);
            }
            else if (logSeverity.Level < MinErrorLevel)
            {
                Debug.LogWarning(message);
            }
            else
            {
                Debug.LogError(message);
            }
        }

        public override void Close()
        {
        }

        /// <summary>
        /// The thresholds are the integer values of SeverityLevel, compared against
        /// logSeverity.Level.
        /// </summary>
        private const int MaxInfoLevel = (int)SeverityLevel.Info;
        private const int MinErrorLevel = (int)SeverityLevel.Error;
    }
}
