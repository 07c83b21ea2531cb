/*
 * Queue settings for analytics reporting: up to 200 items, two parallel processors at below-normal
 * priority, not serial, with retry waiting disabled. MaxItems also sets the capacity of the
 * response queue that NetworkQueue builds from this policy.
 */
using System.Threading;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus.Proxy
{
    internal class AnalyticsQueuePolicy : IOperationQueuePolicy
    {
        public AnalyticsQueuePolicy()
        {
        }

        #region IOperationQueuePolicy implementation

        public int MaxItems
        { 
            get
            {
                return 200;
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
                return ThreadPriority.BelowNormal;
            }
        }

        public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation)
        {
            // Each call attaches a new SimpleRetryPolicy to the operation, replacing any policy
            // already stored there, and returns it.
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
