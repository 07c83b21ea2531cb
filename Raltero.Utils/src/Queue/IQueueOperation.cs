using System;
using System.Threading;

namespace Raltero.Utils.Queue
{
	public enum QueueState
	{
		Open,
		Closing,
		Closed
	}

	/// <summary>
	/// Enabled: the worker waits out the retry time and runs the operation again. Disabled: the
	/// worker moves on, and the operation goes back on the queue once the retry time is over.
	/// </summary>
	public enum RetryWaitSemantics
	{
		Enabled,
		Disabled
	}

	public interface IQueueRetryPolicy
	{
		/// <summary>
		/// True when the result is final; false with the time to wait before the next attempt.
		/// </summary>
		bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime);
	}

	public interface IQueueOperation
	{
		bool IsCanceled { get; }

		IQueueRetryPolicy RetryPolicy { get; set; }

		AsyncResultHandler CompletionRoutine { get; }

		AsyncCallResult Execute(TimeSpan? timeout);

		void BeginRetries();

		void Complete();
	}

	public interface IOperationQueuePolicy
	{
		int MaxItems { get; }

		bool IsSerial { get; }

		int MaxProcessors { get; }

		ThreadPriority Priority { get; }

		RetryWaitSemantics RetryWait { get; }

		IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation);
	}

	public class QueueClosedException : Exception
	{
		public QueueClosedException() : base("The queue is closed") { }
	}

	public class QueueFullException : Exception
	{
		public QueueFullException(string message) : base(message) { }

		public QueueFullException(string message, Exception innerException) : base(message, innerException) { }
	}

	public class QueueEmptyException : Exception
	{
		public QueueEmptyException(string message) : base(message) { }

		public QueueEmptyException(string message, Exception innerException) : base(message, innerException) { }
	}
}
