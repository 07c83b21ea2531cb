/*
 * Queues result handlers with their call results and runs them later from one coroutine, started
 * through the injected coroutine service. Each Dispatch overload wraps its handler and result in a
 * private message class that matches the handler's delegate shape, then adds it to a thread-safe
 * list. The coroutine takes one message per step, invokes it, and logs any exception instead of
 * letting it end the loop. Stop blocks new messages, but the coroutine keeps running until the
 * list is empty, so messages queued before Stop are still delivered.
 */
using System;
using System.Collections;

using Raltero.Utils;
using Raltero.Utils.Collections;

namespace Raltero.Api
{
    public class AsyncMessageDispatcher
    {
        /// <summary>
        /// Shared between the Dispatch calls that add to it and the coroutine that drains it; the
        /// constructor hands this same instance to the coroutine.
        /// </summary>
        ThreadSafeList<IAsyncMessage> dispatchList = null;

        public AsyncMessageDispatcher(ICoroutineService coroutineService)
        {
            Validation.CheckNotNull(coroutineService, "coroutineService");

            dispatchList = new ThreadSafeList<IAsyncMessage>();
            
            // Start a coroutine to run the dispatch.
            coroutineService.StartCoroutine("Async Message Dispatcher", "Dispatch Async Messages", DispatchMessages(dispatchList));
        }

        public void Dispatch(IAsyncMessage asyncMessage)
        {
            // Throws InvalidOperationException once Stop has been called, and nothing resets
            // IsStopped.
            ValidateInsert();
           
            dispatchList.Add(asyncMessage);
        }

        public void Dispatch<T>(AsyncResultHandler<T> resultHandler, AsyncCallResult<T> callResult)
        {
            Dispatch(new AsyncMessage<T>()
                     {
                         ResultHandler = resultHandler,
                         CallResult = callResult
                     });
        }

        public void Dispatch(AsyncResultHandler resultHandler, AsyncCallResult callResult)
        {
            Dispatch(new AsyncMessage()
                     {
                         ResultHandler = resultHandler,
                         CallResult = callResult
                     });
        }

        public void Dispatch(AsyncResultHandlerEx resultHandler, AsyncCallResult callResult, object userData)
        {
            Dispatch(new AsyncMessageEx()
                     {
                         ResultHandler = resultHandler,
                         CallResult = callResult,
                         UserData = userData
                     });
        }
        
        //
        // This instance is now stopped
        //
        public void Stop()
        {
            // Does not end the coroutine at once; the loop exits only after the list is empty.
            IsStopped = true;
        }

        //
        // Returns true if this instance has been stopped
        public bool IsStopped {
            get;
            private set;
        }

        //
        // Returns true if this instance is active.
        public bool IsActive 
        {
            get { 
                return !IsStopped;
            }
        }

        private void ValidateInsert() 
        {
            if (IsStopped)
            {
                throw new System.InvalidOperationException(string.Format("{0} is not active and unable to dispatch", GetType().Name));
            }
        }
      
        //
        // Run coroutine to dispatch the messages.
        IEnumerator DispatchMessages(ThreadSafeList<IAsyncMessage> dispatchList)
        {
            yield return null;

            do
            {
                // Wait for other messages.
                IAsyncMessage dispatch = dispatchList.GetNext();

                // A null result from GetNext is skipped, and the loop just yields for another
                // step.
                if (dispatch != null)
                {
                    try
                    {
                        // dispatch the messages asynchronously.
                        dispatch.Dispatch();
                    } 
                    catch (Exception ex)
                    {
                        // Catching here keeps one failing handler, or a message whose handler is
                        // null, from stopping delivery of the rest.
                        RalteroApplication.LogWarning("Async Dispatch Exception: {0}", ex);
                    }
                }
                // Yielding after every message limits delivery to at most one message per
                // coroutine step.
                yield return null;
            }
            while (IsActive || dispatchList.Count > 0);
        }

        private class AsyncMessage : IAsyncMessage
        {
            public AsyncResultHandler ResultHandler {
                get;
                set;
            }
            
            public AsyncCallResult CallResult {
                get;
                set;
            }

            public void Dispatch()
            {
                ResultHandler(CallResult);
            }
        }
        
        private class AsyncMessage<ResultType> : IAsyncMessage
        {

            public AsyncResultHandler<ResultType> ResultHandler {
                get;
                set;
            }
            
            public AsyncCallResult<ResultType> CallResult {
                get;
                set;
            }
            
            public void Dispatch()
            {
                ResultHandler(CallResult);
            }
        }

        /// <summary>
        /// Same as AsyncMessage, but hands the stored UserData back to the handler as a second
        /// argument.
        /// </summary>
        private class AsyncMessageEx : IAsyncMessage
        {
            public AsyncResultHandlerEx ResultHandler {
                get;
                set;
            }
            
            public AsyncCallResult CallResult {
                get;
                set;
            }

            public object UserData {
                get;
                set;
            }
            
            public void Dispatch()
            {
                ResultHandler(CallResult, UserData);
            }
        }
    }
}
