/*
 * Typed counterpart of the untyped call result: it stores either a T value or an exception, and
 * both the Result getter and the implicit conversion to T rethrow that exception rather than
 * return a value.
 */
using System;
using Raltero.Utils;
namespace Raltero.Utils
{
    public class AsyncCallResult<T>
    {
        /// <summary>
        /// These are typed AsyncCallResult&lt;bool&gt; whatever T is, and as static fields of a
        /// generic class each closed type gets its own pair.
        /// </summary>
        public static readonly AsyncCallResult<bool> True = new AsyncCallResult<bool>(true);
        public static readonly AsyncCallResult<bool> False = new AsyncCallResult<bool>(false);

        private T result;

        #region Constructors

        public AsyncCallResult(T result)
        {
            Result = result;
        }

        public AsyncCallResult(Exception ex)
        {
            Exception = ex;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Lets a result be used where T is expected; for a failed call the conversion throws the
        /// stored exception through Result.
        /// </summary>
        public static implicit operator T(AsyncCallResult<T> result)
        {
            return result.Result;
        }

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

        public T Result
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
