using System;
using System.Threading;
using Raltero.Utils.Diagnostics;

namespace Raltero.Utils.Queue
{
	/// <summary>
	/// Thread safe generic queue.
	/// </summary>
	/// <typeparam name="T">The type of the queued items.</typeparam>
	public class ThreadSafeQueue<T> : MQueue<T>
	{
		QueueStats queueStats = new QueueStats();

		/// <summary>
		/// Gets or sets the reader-writer lock used to process the queue.
		/// </summary>
		ReaderWriterLock ReadWriteLock { get; set; }

		/// <summary>
		/// Constant to use for waiting infinitely for an insertion or removal to be complete.
		/// </summary>
		public static readonly TimeSpan InfiniteTimeout = TimeSpan.FromMilliseconds( Timeout.Infinite );

		/// <summary>
		/// Default initialization.
		/// </summary>
		/// <param name="name">The name of the queue.</param>
		/// <param name="maxItems">The maximum number of items the queue can hold.</param>
		public ThreadSafeQueue( string name, int maxItems = int.MaxValue )
			: base( name, maxItems )
		{
			// The writer lock is used for both insert and remove, so every queue access is
			// exclusive.
			this.ReadWriteLock = new ReaderWriterLock();
		}

		/// <summary>
		/// Inserts an item into the queue.
		/// </summary>
		/// <param name="item">The item to insert.</param>
		/// <param name="timeout">The maximum amount of time to wait to insert the item.</param>
		public void Insert( T item, TimeSpan? timeout = null )
		{
			InsertQueueItem( item, timeout );
		}

		/// <summary>
		/// Performs the lock safe insertion logic.
		/// </summary>
		/// <param name="item">The item to insert.</param>
		/// <param name="timeout">TimeSpan of the timeout. Should be passed as null or 0 for nonblocking, or Timeout.Infinite for a infinite timeout (or an infinte value), 
		/// or greater than zero to specify a timeout.</param>
		protected override bool InsertQueueItem( T item, TimeSpan? timeout = null )
		{
			var maxWaitTime = DateTime.MaxValue;

			// If we have a timeout, calculate the maximum wait time. InfiniteTimeout has none.
			if ( timeout.HasValue && timeout.Value != InfiniteTimeout )
			{
				// DateTime.MaxValue stands for no deadline. Adding a very large span here throws
				// ArgumentOutOfRangeException.
				maxWaitTime = DateTime.UtcNow.Add( timeout.Value );
			}

			DateTime? startWaitTime = null;

			try
			{
				ActionCallback onInsertTimeout = () => { throw new QueueFullException( string.Format( "The queue '{0}' is full", this.Name ) ); };
				// Loop until we either hit the timeout, get the queue or the queue is at capacity.
				do
				{
					// Bail if the queue was closed.
					if ( !this.IsOpen )
					{
						throw new QueueClosedException();
					}

					// A zero timeout skips this throw, so a nonblocking call still tries once with
					// a zero lock wait.
					ActionCallback onLockTimeout = () =>
					{
						// Just bail if there was no wait time.
						if ( !timeout.HasValue || timeout > TimeSpan.Zero )
						{
							throw new QueueFullException( string.Format( "The queue '{0}' is full", this.Name ) );
						}
					};

					// If we have not timed out, wait for the queue lock.
					var waitTime = CalculateWaitTime( maxWaitTime, onLockTimeout);

					// If the lock is not acquired in time, this throws ApplicationException, which
					// the outer catch rewraps as QueueFullException.
					this.ReadWriteLock.AcquireWriterLock( waitTime );

					try
					{
						if ( InsertQueueItemLocked( item ) )
						{
							// The statistics are updated inside the lock, so Count matches the
							// insert that just happened.
							this.queueStats.OnInsert( this.Count, startWaitTime );
							return true;
						}
					}
					finally
					{
						this.ReadWriteLock.ReleaseWriterLock();
					}
				
					// If this was our first failed attempt to insert an item, then update the wait start time.
					startWaitTime = startWaitTime ?? DateTime.UtcNow;

					// Wait for a change then try again.
					}
				while ( WaitForQueueChange( TimeSpan.FromMilliseconds( CalculateWaitTime( maxWaitTime, onInsertTimeout ) ) ) );

				// Throw a timeout exception since we hit this timeout.
				throw new QueueFullException( string.Format( "The queue '{0}' is full", this.Name ) );
			}
			catch ( ApplicationException ex )
			{
				throw new QueueFullException( string.Format( "The queue '{0}' is full", this.Name ), ex );
			}
		}

		/// <summary>
		/// Calculates the remaining time we have in which to wait.
		/// </summary>
		/// <param name="maxWaitTime">The system time in which we stop waiting.</param>
		/// <param name="action">The action to do if we're out of time. This action will abort the process through an exception.</param>
		/// <returns>The remaining wait time in milliseconds.</returns>
		private static int CalculateWaitTime( DateTime maxWaitTime, ActionCallback action )
		{
			// The action normally throws, so the method returns only when time remains or the
			// action chooses not to throw.
			if ( maxWaitTime < DateTime.UtcNow && action != null )
			{
				// If our action raises an exception, we're done.
				action();
			}

			// The whole time is compared and the wait is capped at int.MaxValue milliseconds, so
			// DateTime.MaxValue waits as long as a lock wait can.
			return (int)Math.Max( 0, Math.Min( int.MaxValue, ( maxWaitTime - DateTime.UtcNow ).TotalMilliseconds ) );
		}

		/// <summary>
		/// Gets an item from the queue.
		/// </summary>
		/// <param name="timeout">The amount of time to wait for a queue item.</param>
		/// <returns>The item removed from the queue.</returns>
		public T GetItem( TimeSpan? timeout = null )
		{
			T item;
			RemoveQueueItem( out item, timeout );
			return item;
		}

		/// <summary>
		/// Performs the lock safe removal logic from a queue.
		/// </summary>
		/// <param name="item">The item that is removed from the queue.</param>
		/// <param name="timeout">The amount of time to wait for a queue item to appear for removal. Null or 0 for non blocking.</param>
		protected override bool RemoveQueueItem( out T item, TimeSpan? timeout )
		{
			var maxWaitTime = DateTime.MaxValue;
			// item stays at default(T) on every path that throws.
			item = default(T);

			// If we have a timeout, calculate the maximum wait time. InfiniteTimeout has none.
			if ( timeout.HasValue && timeout.Value != InfiniteTimeout )
			{
				maxWaitTime = DateTime.UtcNow.Add( timeout.Value );
			}

			DateTime? startWaitTime = null;

			try
			{
				ActionCallback onGetTimeout = () => { throw new QueueEmptyException( string.Format( "The queue '{0}' is empty", this.Name ) ); };
				// Loop until we either hit the timeout or get an item from the queue.
				do
				{
					// Bail if the queue was closed.
					if ( this.IsClosed )
					{
						throw new QueueClosedException();
					}

					// If we have not timed out, wait for the queue lock.
					ActionCallback onLockTimeout = () =>
					{
						// Just bail if there was no wait time.
						if ( !timeout.HasValue || timeout > TimeSpan.Zero )
						{
							throw new QueueEmptyException( string.Format( "The queue '{0}' is empty", this.Name ) );
						}
					};
					var waitTime = CalculateWaitTime( maxWaitTime, onLockTimeout );

					// A lock timeout raises ApplicationException, which is rewrapped as
					// QueueEmptyException below.
					this.ReadWriteLock.AcquireWriterLock( waitTime );

					try
					{
						if ( RemoveQueueItemLocked( out item ) )
						{
							this.queueStats.OnGet( startWaitTime );
							return true;
						}
					}
					finally
					{
						this.ReadWriteLock.ReleaseWriterLock();
					}

					// If this was our first failed attempt to get an item, then update the wait start time.
					startWaitTime = startWaitTime ?? DateTime.UtcNow;

					// Wait for a change then try again.
				}
				while ( WaitForQueueChange( TimeSpan.FromMilliseconds( CalculateWaitTime( maxWaitTime, onGetTimeout ) ) ) );

				// Throw a timeout exception since we hit this timeout.
				throw new QueueEmptyException( string.Format( "The queue '{0}' is empty", this.Name ) );
			}
			catch ( ApplicationException ex )
			{
				throw new QueueEmptyException( string.Format( "The queue '{0}' is empty", this.Name ), ex );
			}
		}

		/// <summary>
		/// Finalizer for the queue.
		/// </summary>
		~ThreadSafeQueue()
		{
			Dispose( false );
		}

		/// <summary>
		/// Called when the queue is disposing.
		/// </summary>
		/// <param name="isDisposing">True when called from Dispose rather than the finalizer.</param>
		protected override void Dispose( bool isDisposing )
		{
			if ( isDisposing )
			{
				// Only the reference is dropped. Any later insert or remove fails with
				// NullReferenceException.
				this.ReadWriteLock = null;
			}
		}

		/// <summary>
		/// Delegate callback for operations wishing to throw a timeout exception on timeout.
		/// </summary>
		private delegate void ActionCallback();
	}
}
