namespace Raltero.Utils
{
    /// <summary>
    /// Provides a means of hooking into an AsyncResultHandler and processing the response.
    /// </summary>
    public class AsyncResultHandlerProxy<T>
    {
        #region Constructors

        /// <summary>
        /// Construct a new Async callback proxy
        /// </summary>
        /// <param name="clientHandler">The handler that we will call if a result is returned</param>
        public AsyncResultHandlerProxy(AsyncResultHandler<T> clientHandler)
        {
            // Checked once here, so CallbackProxy never invokes a null delegate.
            Validation.CheckNotNull(clientHandler, "clientHandler");
            ClientHandler = clientHandler;
        }

        #endregion

        #region Helper Methods

        private AsyncResultHandler<T> ClientHandler { get; set; }

        #endregion

        #region Public Members

        #region Methods

        /// <summary>
        /// This gets called by the Async Handler for notification of the Result
        /// </summary>
        public virtual void CallbackProxy(AsyncCallResult<T> result)
        {
            // Every result is forwarded unchanged, including results carrying an exception.
            // Subclasses override this to intercept or drop results.
            ClientHandler(result);
        }

        #endregion

        #endregion
    }
}
