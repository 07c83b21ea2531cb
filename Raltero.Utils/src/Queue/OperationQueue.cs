using System;
using System.Threading;
using System.Threading.Tasks;

namespace Raltero.Utils.Queue
{
	/// <summary>
	/// Represents a queue for deferred process of operations.
	/// </summary>
	public class OperationQueue
	{
		/// <summary>
		/// Name of the Internal Operation Queue.
		/// </summary>
		string name;

		/// <summary>
		/// Gets the name of the queue.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The policy which describes this queue.
		/// </summary>
		IOperationQueuePolicy queuePolicy;

		/// <summary>
		/// Gets the policy for this queue.
		/// </summary>
		public IOperationQueuePolicy QueuePolicy
		{
			get { return queuePolicy; }
		}

		/// <summary>
		/// The operations queue.
		/// </summary>
		ThreadSafeQueue<IQueueOperation> operationQueue;

		/// <summary>
		/// Gets the queue implementation for the operations.
		/// </summary>
		protected ThreadSafeQueue<IQueueOperation> Queue
		{
			get { return operationQueue; }
		}

		/// <summary>
		/// Gets or sets the synchronization object used internally for the queue.
		/// </summary>
		protected object InternalLock { get; private set; }

		/// <summary>
		/// Event for suspending and resuming the processing threads.
		/// </summary>
		ManualResetEvent suspendEvent = new ManualResetEvent( true );

		/// <summary>
		/// The suspend & resume counter.
		/// </summary>
		int suspendResumeCount;

		/// <summary>
		/// Flag indicating that the queue has been shutdown.
		/// </summary>
		int shutdown = 0;

		/// <summary>
		/// Number of operations being processed.
		/// </summary>
		int activeRequests;

		/// <summary>
		/// Initializes the queue state.
		/// </summary>
		public OperationQueue( string name, IOperationQueuePolicy queuePolicy )
		{
			// The name becomes part of each worker thread's name and of the inner queue's name, so
			// it is checked before any thread exists.
			Validation.CheckString( name, "name" );
			Validation.CheckNotNull( queuePolicy, "queuePolicy" );
			this.name = name;
			this.queuePolicy = queuePolicy;
			// The lock must exist before Init starts the workers, because they take it as soon as
			// they pick up an operation.
			this.InternalLock = new object();
			this.Init();
		}

		/// <summary>
		/// Initializes the queue and its request processes.
		/// </summary>
		private void Init()
		{
			InitializeQueues();
			CreateRequestThreads();
		}

		/// <summary>
		/// Initializes the caller queues.
		/// </summary>
		private void InitializeQueues()
		{
			this.operationQueue = new ThreadSafeQueue<IQueueOperation>( name + "_queue", queuePolicy.MaxItems );
		}

		/// <summary>
		/// Create the processing threads for the underlying operations.
		/// </summary>
		private void CreateRequestThreads()
		{
			int threadCount;

			// A serial queue always runs exactly one worker, whatever MaxProcessors says, so
			// operations finish in the order they were taken.
			if ( this.QueuePolicy.IsSerial )
			{
				threadCount = 1;
			}
			else
			{
				threadCount = this.QueuePolicy.MaxProcessors;
			}

			// If MaxProcessors is zero or negative, no worker starts and queued items are never
			// processed.
			for ( int i = 0; i < threadCount; i++ )
			{
				Thread t = CreateThread( ProcessRequests );
				t.Start();
			}
		}

		/// <summary>
		/// Utility method for creating a thread and assigning its name.
		/// </summary>
		private Thread CreateThread( ThreadStart threadStart )
		{
			// Background threads do not keep the process alive, so workers that are still blocked
			// in GetItem never delay process exit.
			return new Thread( threadStart )
			{
				IsBackground = true,
				Priority = this.QueuePolicy.Priority,
				Name = this.GetType().Name + "[\"" + this.name + "\"]"
			};
		}

		/// <summary>
		/// Override to be notified when the idle status changes.
		/// </summary>
		protected virtual void OnIdleChanged( bool isIdle )
		{
		}

		/// <summary>
		/// Adds an active request to the count.
		/// </summary>
		private void AddActiveRequest()
		{
			lock ( InternalLock )
			{
				// Only the change from zero to one active request reports busy, so two workers
				// starting together raise a single notification.
				if ( activeRequests++ == 0 )
				{
					this.OnIdleChanged( false );
				}
			}
		}

		/// <summary>
		/// Removes the active request from the count.
		/// </summary>
		private void CompleteActiveRequest()
		{
			lock ( this.InternalLock )
			{
				// The guard keeps the count from going negative, so an extra completion cannot
				// report idle a second time.
				if ( activeRequests > 0 )
				{
					if ( --activeRequests == 0 )
					{
						// This is called while holding InternalLock, so an override must not block
						// on another thread that needs this lock.
						this.OnIdleChanged( true );
					}
				}
			}
		}

		/// <summary>
		/// Gets the retry policy associated with the specified operation.
		/// </summary>
		protected IQueueRetryPolicy GetRetryPolicy( IQueueOperation operation )
		{
			// A retry policy set on the operation takes precedence, and the queue policy is used
			// only when the operation has none.
			var retryPolicy = operation.RetryPolicy;

			if ( retryPolicy == null )
			{
				retryPolicy = this.QueuePolicy.GetRetryPolicy( operation );
			}

			return retryPolicy;
		}
	
		/// <summary>
		/// Performs final cleanup of the operation upon successful completion.
		/// </summary>
		/// <param name="operation">The operation that completed.</param>
		protected virtual void OnComplete( IQueueOperation operation )
		{
		}

		/// <summary>
		/// Completes a queue operation.  
		/// </summary>
		/// <param name="operation">The operation to be completed.</param>
		/// <param name="result">The result of the operation.</param>
		/// <returns>False if the operation should be executed again.</returns>
		protected virtual bool CompleteOperation( IQueueOperation operation, AsyncCallResult result )
		{
			IQueueRetryPolicy policy = GetRetryPolicy( operation );
			TimeSpan? retryTimeout = null;
			var isCompleted = true;

			// Check for an outcome.
			if ( policy != null )
			{
				// With no retry policy, every result is accepted on the first attempt.
				isCompleted = policy.CanAccept( result, out retryTimeout );
			}

			if ( isCompleted )
			{
				// Alert the caller of the completion status and clean up.
				try
				{
					// Complete runs in finally, so the operation reaches its final state even if
					// the callback throws; OnComplete is then skipped.
					operation.CompletionRoutine( result );
				}
				finally
				{
					operation.Complete();
				}

				OnComplete( operation );
			}
			else
			{
				// Do not fire any callbacks until we hit the retry timeout, to allow a controlled reprocessing of the item.
				operation.BeginRetries();

				// Sleep before continuing in processing this request, if we are a serial.
				if ( this.QueuePolicy.IsSerial || this.QueuePolicy.RetryWait == RetryWaitSemantics.Enabled )
				{
					// retryTimeout is read without a null check, so a policy that rejects a result
					// must always supply a timeout.
					Thread.Sleep( retryTimeout.Value );
				}
				else
				{
					// The worker is free at once; the operation is queued again after the wait.
					Task.Delay( retryTimeout.Value ).ContinueWith( delay => this.operationQueue.Insert( operation ) );
					isCompleted = true;
				}
			}

			return isCompleted;
		}

		/// <summary>
		/// Thread for processing operations.
		/// </summary>
		private void ProcessRequests()
		{
			while ( true )
			{
				try
				{
					// Wait for the suspend point.
					this.suspendEvent.WaitOne();

					// Try to get an operation
					var operation = this.operationQueue.GetItem();

					// Skip it if it was canceled.
					if ( operation.IsCanceled )
					{
						continue;
					}

					// Process the operation
					try
					{
						// The request is counted inside the try, so the finally always balances
						// it, even when Execute throws.
						this.AddActiveRequest();

						AsyncCallResult result = null;

						do
						{
							// An exception from Execute is the operation's result, so it still
							// completes.
							try
							{
								result = operation.Execute( null );
							}
							catch ( Exception ex )
							{
								result = new AsyncCallResult( ex );
							}
						}
						while ( !this.CompleteOperation( operation, result ) );
					}
					finally
					{
						this.CompleteActiveRequest();
					}
				}
				catch ( QueueClosedException )
				{
					// Closing the queue is the only way a worker loop ends; any other exception is
					// written out and the loop continues.
					break;
				}
				catch ( Exception ex )
				{
					Console.Out.WriteLine( ex );
				}
			}
		}

		/// <summary>
		/// Shuts down the queue.  After shutting down the queue, all processing request threads are shutdown.
		/// </summary>
		/// <param name="waitForPendingItems">Yes to wait for the queue to process all outstanding operation.</param>
		public virtual void Close( bool waitForPendingItems )
		{
			// Workers leave their loop when GetItem throws QueueClosedException; this does not
			// wait for the threads to finish.
			this.operationQueue.Close( waitForPendingItems );
		}
	}
}
