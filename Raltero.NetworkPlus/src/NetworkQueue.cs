using System;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus
{
	/// <summary>
	/// A network queue impelmentation for performing the mechanics of sending network requests.
	/// </summary>
    public class NetworkQueue : OperationQueue
    {
        /// <summary>
        /// Created lazily under InternalLock. Completed requests wait here until ReadResponse takes
        /// them.
        /// </summary>
        private ThreadSafeQueue<NetworkRequest> responseQueue;

        public NetworkQueue (
            string name,
            IOperationQueuePolicy queuePolicy)
            : base(name, queuePolicy)
        {

        }

        [ThreadSafe]
        protected override void OnIdleChanged(bool isIdle)
        {
            // When input is closed and the workers are idle, a waiting close lets readers drain
            // what is left and then receive QueueClosedException.
            if (isIdle && Queue.IsClosed)
            {
                ResponseQueue.Close(true);
            }
        }

        /// <summary>
        /// Runs once per completed operation. An operation that is not a NetworkRequest would be
        /// inserted as null.
        /// </summary>
        protected override void OnComplete(IQueueOperation operation)
        {
            ResponseQueue.Insert(operation as NetworkRequest);
        }

        private ThreadSafeQueue<NetworkRequest> ResponseQueue
        {
            get
            {
                lock (InternalLock)
                {
                    if (responseQueue == null)
                    {
                        // Bounded by the same MaxItems as the input queue, so a full response
                        // queue can hold up completions until a reader takes items.
                        responseQueue = new ThreadSafeQueue<NetworkRequest>(string.Format("{0}_responseQueue", Name), QueuePolicy.MaxItems);
                    }
                }
                return responseQueue;
            }
        }

		/// <summary>
		/// Closes the instance.
		/// </summary>
		/// <param name="waitForPendingItems">If set to <c>true</c> wait for pending items.  Otherwise the queue will
		/// be forced to abrupt closure, cancelling all the pending operations.</param>
		public override void Close(bool waitForPendingItems)
		{
			base.Close (waitForPendingItems);

            // A forced close also closes the response queue, so a reader blocked in ReadResponse
            // is released instead of waiting for responses that will never come.
            if ( !waitForPendingItems )
            {
                // cancel pending response queue items to ensure clean close of queue and release blocked threads.
                ResponseQueue.Close(false);
            }
		}
		
		/// <summary>
		/// Sends a request.
		/// 
		/// Consistent with the IQueue interface, this call may be blocked while waiting for queue availability, depending on 
		/// the QueuePolicy and the specified timeouts.  For example, the queue could not accept a new operation until some other
		/// operation has completed.
		/// 
		/// An exception could also occur if the event could not be accepted by the queue, or reading a result is interrupted by a forced queue closure.
		/// </summary>
		/// <param name="request">The network request.</param>
		/// <param name="timeout">The maximum time to wait for queue availabilty, or null/TimeSpan.MaxValue.</param>
		public void SendRequest(NetworkRequest request, TimeSpan? timeout = null)
		{
			Validation.CheckNotNull(request, "request");
			// Only null is checked; the same request instance inserted twice would run twice.
			Queue.Insert(request, timeout);
		}
		
		/// <summary>
		/// Reads any available network  response.
		/// 
		/// There is an opportunity for the completion callback to be queued after the Operation is marked as completed.   For this reason
		/// it c an be possible that the response is not immediately available at the time a request is considered completed.
		/// 
		/// Consistent with the IQueue interface, this call may block indefinetly waiting for an available result.  However,
		/// so long as callbacks do not block or are not too long running, the response should eventually be There.
		/// </summary>
		/// <returns>A network response.</returns>
		/// <param name="timeout">The maximum time to wait for a network response, or null/TimeSpan.MaxValue.</param>
		public NetworkRequest ReadResponse(TimeSpan? timeout = null)
        {
            return ResponseQueue.GetItem(timeout);
        }
    }
}
