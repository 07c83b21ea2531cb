using System;

namespace Raltero.Utils.Queue
{
	/// <summary>
	/// Implementation for a queue operation.
	/// </summary>
	public abstract class QueueOperation : IQueueOperation
	{
		/// <summary>
		/// Defines the possible states for a queue operation.
		/// </summary>
		protected enum QueueOpState
		{
			/// <summary>
			/// The operation is in an undefined state.
			/// </summary>
			None,

			/// <summary>
			/// The operation has been cancelled.
			/// </summary>
			Canceled,

			/// <summary>
			/// The operation is running.
			/// </summary>
			Executing,

			/// <summary>
			/// The operation has completed successfully and is waiting its response to be invoked.
			/// </summary>
			PendingComplete,

			/// <summary>
			/// The operation's response has been handled. This should be the last state of thw item.
			/// </summary>
			Complete,

			/// <summary>
			/// The operation is being retried.
			/// </summary>
			Retrying
		}

		/// <summary>
		/// Gets or sets the queue state.
		/// </summary>
		protected QueueOpState State { get; set; }

		/// <summary>
		/// Override to provide an argument for the Operationcancelled exception.
		/// </summary>
		protected virtual string GetCancelMessage()
		{
			return null;
		}

		/// <summary>
		/// Override to provide a different cancelled exception result when the operation is cancelled.
		/// </summary>
		protected virtual AsyncCallResult CreateCancelResult()
		{
			// The cancel message comes from GetCancelMessage, which is null unless a derived class
			// overrides it.
			return new AsyncCallResult( new OperationCanceledException( GetCancelMessage() ) );
		}

		/// <summary>
		/// Wraps the operation execution routing with standard operation state.
		/// </summary>
		/// <param name="timeout">The timeout for the operation.</param>
		AsyncCallResult IQueueOperation.Execute( TimeSpan? timeout )
		{
			// A canceled operation never reaches OnExecute; the caller gets the cancel result
			// instead.
			if ( this.IsCanceled )
			{
				return CreateCancelResult();
			}

			this.State = QueueOpState.Executing;

			try
			{
				return OnExecute( timeout );
			}
			finally
			{
				// This runs even when OnExecute throws, so the state never stays at Executing.
				this.State = QueueOpState.PendingComplete;
			}
		}

		/// <summary>
		/// Derived classes should override to perform the operation.
		/// </summary>
		/// <param name="timeout">The timeout for the operation.</param>
		protected abstract AsyncCallResult OnExecute( TimeSpan? timeout );

		/// <summary>
		/// Gets the cancel status.
		/// </summary>
		public bool IsCanceled
		{
			// Only the Canceled state counts. Nothing shown here sets it, so a derived class must
			// do so.
			get { return this.State == QueueOpState.Canceled; }
		}

		/// <summary>
		/// Invoked when the operation begins retrying.
		/// </summary>
		void IQueueOperation.BeginRetries()
		{
			// The worker calls this before waiting for the retry.
			this.State = QueueOpState.Retrying;
		}

		/// <summary>
		/// Invoked when the operation has completed.
		/// </summary>
		void IQueueOperation.Complete()
		{
			// This is called from a finally block, so it is reached even if the completion routine
			// throws.
			this.State = QueueOpState.Complete;
		}

		/// <summary>
		/// Gets or sets the retry policy for this operation.
		/// </summary>
		public IQueueRetryPolicy RetryPolicy { get; set; }

		/// <summary>
		/// Gets the event to invoked when this operation completes.
		/// </summary>
		public AsyncResultHandler CompletionRoutine { get; protected set; }

	}
}
