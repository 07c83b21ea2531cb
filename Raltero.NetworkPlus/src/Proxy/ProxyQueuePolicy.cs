/*
 * Queue settings for general proxy REST traffic: at most 50 items, two parallel processors at
 * normal priority, not serial, with retry waiting disabled. It differs from the analytics policy
 * only in its smaller capacity and higher priority.
 */
using System.Threading;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus.Proxy
{
    internal class ProxyQueuePolicy : IOperationQueuePolicy
    {
        public ProxyQueuePolicy()
        {
        }

        #region IOperationQueuePolicy implementation

        public int MaxItems
        { 
            get
            {
                return 50;
            }
        }

        public bool IsSerial
        { 
            get
            {
                return false;
            }
        }

        public int MaxProcessors
        { 
            get
            {
                return 2;
            }
        }

        public ThreadPriority Priority
        {
            get
            {
                return ThreadPriority.Normal;
            }
        }

        public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation)
        {
            // As in the analytics policy, each call attaches a new SimpleRetryPolicy to the
            // operation and returns it.
            return operation.RetryPolicy = new SimpleRetryPolicy();
        }

        public RetryWaitSemantics RetryWait
        { 
            get
            {
                return RetryWaitSemantics.Disabled;
            }
        }
        #endregion
    }
}
