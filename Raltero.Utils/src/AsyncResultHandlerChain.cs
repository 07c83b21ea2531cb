/*
 * Combines two result handlers into one callback. CallbackProxy passes the same result to the
 * first handler and then the second, and the finally block runs the second even when the first
 * throws, after which that exception continues upward.
 */
namespace Raltero.Utils
{
    public class AsyncResultHandlerChain
    {
        #region Constructors

        public AsyncResultHandlerChain(AsyncResultHandler first, AsyncResultHandler second)
        {
            Validation.CheckNotNull(first, "first");
            Validation.CheckNotNull(second, "second");
            First = first;
            Second = second;
        }

        #endregion

        #region Helpers

        private AsyncResultHandler First { get; set; }

        private AsyncResultHandler Second { get; set; }

        #endregion

        #region Public Members

        public void CallbackProxy(AsyncCallResult result)
        {
            try { First(result); }
            finally { Second(result); }
        }

        #endregion
    }
}
