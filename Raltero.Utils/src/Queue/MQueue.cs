using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using Raltero.Utils.Events;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Simple queue wrapper that can be used to decouple asynchronous events.
    /// Items are added to the queue by some asynchronous process and then removed by another process
    /// to do some work.
    /// </summary>
    public class MQueue< T > : IDisposable
    {
        private IList< T > queue;

		private QueueState state;

        EventHandler closedListeners, closingListeners;
        EventHandler queueEmptyListeners, queueItemListeners, queueFullListeners;

        /// <summary>
        /// maxItems defaults to unbounded; inserts beyond it are refused rather than blocking.
        /// </summary>
        public MQueue( string name, int maxItems = int.MaxValue )
        {
            Validation.CheckString( name, "name" );
            Name = name;
            MaxItems = maxItems;
            queue = new List< T >();
            WaitForClose = new ManualResetEvent( false );
            ResetEvent = new AutoResetEvent( false );
        }

        #region IQueue< T > Members
		
        public string Name { get; private set; }
		
        public int MaxItems { get; private set; }

        public int Count { get { return queue.Count; } }

        public bool IsOpen { get { return State == QueueState.Open; } }

        public bool IsClosed { get { return State == QueueState.Closed; } }

        public bool IsClosing { get { return State == QueueState.Closing; } }

        public bool IsEmpty { get { return Count == 0; } }


        /// <summary>
        /// With waitForPendingItems on a non-empty queue the state becomes Closing, and it finishes
        /// closing when the last item is removed; a later call with false forces Closed.
        /// </summary>
        public void Close( bool waitForPendingItems )
        {
            // The list lock is taken first, in the same order as removal, so closing never
            // clears the list while another thread changes it.
            lock ( queue )
            lock ( this )
            {
                if ( State == QueueState.Open )
                {
                    State = waitForPendingItems && !IsEmpty ? QueueState.Closing : QueueState.Closed;
                }
                // If we were already closing but the caller changes
                // his/her mind and wants to do an immediate close, do it
                if ( State == QueueState.Closing && !waitForPendingItems )
					{
                    State = QueueState.Closed;
                }
            }
        }

        #endregion

        #region Private Members

        private ManualResetEvent WaitForClose { get; set; }

        private AutoResetEvent ResetEvent { get; set; }

        private QueueState State
        {
            get
            {
				QueueState qs;
                // Locks on the instance, the same lock that Close and the empty check use.
                lock ( this ) qs = state;
                return qs;
            }
            set
            {
                if ( state != value )
                {
                    state = value;
                    if ( state == QueueState.Closed )
                    {
                        // Close waiters are released and listeners notified before the items are
                        // dropped; the ResetEvent signal then wakes any thread waiting for a queue
                        // change.
                        WaitForClose.Set();
                        OnClosed();
                        // Clear the queue just to free anything that might be referenced (freeing memory);
                        queue.Clear();
                        ResetEvent.Set();
                    }
                    else if ( state == QueueState.Closing )
                    {
                        OnClosing();
                    }
                }
            }
        }

        /// <summary>
        /// Protected unified method for removing items
        /// derived classes who override this may want to consider searching
        /// index + (maxItems if cyclical) 0 for open slot. Derived classes so
        /// inclined can still use synchronization with queue
        /// </summary>
        protected virtual bool RemoveQueueItem( out T item, TimeSpan? timeout = null )
        {
            // Removal and insertion lock the list itself, which is separate from the instance lock
            // used for state.
            bool removed;
            lock ( queue )
            {
                removed = RemoveQueueItemLocked( out item );
            }
            return removed;
        }

        protected bool RemoveQueueItemLocked( out T item )
        {
            item = default( T );
            bool removed;
            if ( removed = queue.Count > 0 )
            {
                item = SelectItemToRemove();
                // The last removal while Closing completes the close instead of raising Empty, so
                // listeners get Closed or Empty, never both.
                if ( queue.Count == 0 )
                {
                    // special case; queue is empty just after removing this item
                    bool closed = false;
                    // This takes the instance lock while the list lock is held; Close takes only
                    // the instance lock, so locks are always taken in the order list then
                    // instance.
                    lock ( this )
                    {
                        if ( closed = IsClosing )
                        {
                            State = QueueState.Closed;
                        }
                    }
                    if ( !closed )
                    {
                        OnEmpty();
                    }
                }
                SetQueueChanged();
            }
            return removed;
        }

        /// <summary>
        /// Default order is FIFO; derived classes may override this to pick another item.
        /// </summary>
        protected virtual T SelectItemToRemove()
        {
            T item = queue[ 0 ];
            queue.RemoveAt( 0 );
            return item;
        }

        /// <summary>
        /// Protected unified method for inserting items
        /// derived classes who override this may want to consider searching
        /// index + (maxItems if cyclical) 0 for open slot. Derived classes so
        /// inclined can still use synchronization with queue
        /// </summary>
        protected virtual bool InsertQueueItem( T item, TimeSpan? timeout = null )
        {
            bool inserted;
            lock ( queue )
            {
                inserted = InsertQueueItemLocked( item );
            }
            return inserted;
        }

        /// <summary>
        /// Method to support the case where derived classes
        /// overriding InsertQueueItem want to call the base class implementation.
        /// in some specific way, e.g. to insert into the queue in a special order.
        /// </summary>
        protected bool InsertQueueItemLocked( T item )
        {
            bool inserted;

            // Inserts are not blocked by Closing or Closed; only capacity is checked.
            if ( inserted = MaxItems > queue.Count )
            {
                InsertItemIntoQueue( item );

                // NotEmpty fires only on the transition from zero items to one.
                if ( queue.Count == 1 )
                {
                    OnNotEmpty();
                }
                // Full fires when the insert reaches MaxItems exactly; with MaxItems 1, a single
                // insert raises both NotEmpty and Full.
                if ( MaxItems == queue.Count )
                {
                    OnFull();
                }
                SetQueueChanged();
            }

            return inserted;
        }

        protected virtual void InsertItemIntoQueue( T item )
        {
            queue.Add( item );
        }

        protected bool WaitForQueueChange( TimeSpan? timeout = null )
        {
            // A null timeout waits forever; the auto-reset event wakes one waiter for each change.
            return ResetEvent.WaitOne( timeout ?? TimeSpan.FromMilliseconds( Timeout.Infinite ) );
        }

        protected void SetQueueChanged()
        {
            ResetEvent.Set();
        }

        private void OnClosing()
        {
            if ( closingListeners != null )
            {
                EventHelpers.FireEvent( closingListeners, this, EventArgs.Empty );
            }
        }

        private void OnClosed()
        {
            if ( closedListeners != null )
            {
                EventHelpers.FireEvent( closedListeners, this, EventArgs.Empty );
            }
        }

        private void OnNotEmpty()
        {
            if ( queueItemListeners != null )
            {
                EventHelpers.FireEvent( queueItemListeners, this, EventArgs.Empty );
            }
        }

        private void OnEmpty()
        {
            if ( queueEmptyListeners != null )
            {
                EventHelpers.FireEvent( queueEmptyListeners, this, EventArgs.Empty );
            }
        }

        private void OnFull()
        {
            if ( queueFullListeners != null )
            {
                EventHelpers.FireEvent( queueFullListeners, this, EventArgs.Empty );
            }
        }

        #endregion

        ~MQueue()
        {
            Dispose( false );
        }
		
        /// <summary>
        /// On the finalizer path nothing is released; the wait handles release their own resources.
        /// </summary>
        protected virtual void Dispose( bool isDisposing )
        {
            if ( isDisposing )
            {
                queue = null;
                WaitForClose.Close();
                WaitForClose = null;
                ResetEvent.Close();
                ResetEvent = null;
            }
        }
		
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
    }

}
