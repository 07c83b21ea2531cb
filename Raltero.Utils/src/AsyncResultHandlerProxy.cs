namespace Raltero.Utils
{
    /// <summary>
    /// Provides a means of hooking into an AsyncResultHandler and processing the response.
    /// </summary>
    public class AsyncResultHandlerProxy
    {
        #region Constructors

        /// <summary>
        /// Construct a new Async callback proxy
        /// </summary>
        /// <param name="clientHandler">The handler that we will call if a result is returned</param>
        public AsyncResultHandlerProxy(AsyncResultHandler clientHandler)
        {
            // Checked once here, so CallbackProxy never invokes a null delegate.
            Validation.CheckNotNull(clientHandler, "clientHandler");
            ClientHandler = clientHandler;
        }

        #endregion

        #region Helper Methods

        private AsyncResultHandler ClientHandler { get; set; }

        #endregion

        #region Public Members

        #region Methods

        /// <summary>
        /// Cancel any pending hand-off to the Client's Callback Result
        /// </summary>
        public virtual void Cancel() { }

        /// <summary>
        /// This gets called by the Async Handler for notification of the Result
        /// </summary>
        public virtual void CallbackProxy(AsyncCallResult result)
        {
            // The base class forwards every result unchanged, including results carrying an
            // exception. The base Cancel is empty and does not stop this call.
            ClientHandler(result);
        }

        #endregion

        #endregion
    }
}
