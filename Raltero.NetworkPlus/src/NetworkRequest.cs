using System;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus
{
	/// <summary>
	/// A network request, which can be run on a NetworkQueue.
	/// </summary>
    public abstract class NetworkRequest : QueueOperation, IDisposable
    {
        #region Construction/Destruction

        protected NetworkRequest(Uri endpoint, AsyncResultHandlerEx clientHandler = null)
        {
            Validation.CheckNotNull(endpoint, "endpoint");
            // Routes the completion result into Response, which the reader of the response queue
            // reads together with ClientHandler.
            CompletionRoutine = SetResponse;
            EndPoint = endpoint;
            ClientHandler = clientHandler;
            // A new Guid is made per instance. Retries run the same instance, so they keep the
            // same id.
            MessageId = Guid.NewGuid();
        }
        #endregion

        #region Abstract Operation Overrides

		/// <summary>
		/// This method is abstract, and is called from a worker thread, which should be used to process the network request.
		/// </summary>
		/// <returns>The result from Send.</returns>
		/// <param name="timeout">Timeout.</param>
        public abstract AsyncCallResult Send(TimeSpan? timeout = null);
		#endregion

        #region Public Properties
        public Uri EndPoint { get; private set; }

        private Guid MessageId
        {
            set { messageId = value; }
        }
        private Guid messageId;

        public AsyncCallResult Response
        {
            get { return response; }
            private set { response = value; }
        }
        private AsyncCallResult response;

        public AsyncResultHandlerEx ClientHandler
        {
            get { return clientHandler; }
            private set { clientHandler = value; }
        }
        private AsyncResultHandlerEx clientHandler;
        #endregion

        #region Private Functions
        private void SetResponse(AsyncCallResult result)
        {
            Response = result;
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Called when the instance is being disposed. This should only be
        /// called directly from the Dispose method and the finalizer.
        /// </summary>
        protected virtual void OnDisposing()
        {
            // do nothing.
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Finalizer which disposes the instance without calling OnDisposing.
        /// </summary>
        ~NetworkRequest()
        {
            // Passing false skips OnDisposing, because other managed objects may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the instance, calling OnDisposing when not called from the finalizer.
        /// </summary>
        /// <param name="isDisposing">This should be set to false when this method is being called from a destructor and true otherwise.</param>
        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                OnDisposing();
            }
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // OnDisposing has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
