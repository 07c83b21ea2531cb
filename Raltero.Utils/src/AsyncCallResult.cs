/*
 * Carries the outcome of an asynchronous call as either a result object or an exception. Callers
 * test HasException or HasResult first, because reading Result or GetResult rethrows a stored
 * exception instead of returning a value.
 */
using System;
using Raltero.Utils;
namespace Raltero.Utils
{
    public class AsyncCallResult
    {
        public static readonly AsyncCallResult True = new AsyncCallResult(true);
        public static readonly AsyncCallResult False = new AsyncCallResult(false);
        /// <summary>
        /// A bare null binds to the Exception constructor, which leaves both fields unset, so Null
        /// still reports HasResult and yields a null Result.
        /// </summary>
        public static readonly AsyncCallResult Null = new AsyncCallResult(null);
        private object result;

        #region Constructors

        public AsyncCallResult(object result)
        {
            Result = result;
        }

        public AsyncCallResult(Exception ex)
        {
            Exception = ex;
        }

        #endregion

        #region Public Members

        public Exception Exception
        {
            get; private set;
        }

        public bool HasException
        {
            get { return Exception != null; }
        }

        public bool HasResult
        {
            get { return !HasException; }
        }

        public object Result
        {
            get
            {
                if (Exception != null) { throw Exception; }
                return result;
            }

            private set
            {
                this.result = value;
            }
        }

        /// <summary>
        /// This is an unboxing or reference cast: a mismatched type throws InvalidCastException,
        /// and a null result with a value-type T throws NullReferenceException.
        /// </summary>
        public T GetResult<T>()
        {
            return (T)this.Result;
        }

        public override string ToString()
        {
            if (!this.HasException)
            {
                if (this.result == null) { return "(null)"; }
                else { return this.result.ToString(); }
            }
            return this.Exception.ToString();
        }

        #endregion
    }
}
