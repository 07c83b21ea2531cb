/*
 * Accepts any successful result at once and accepts a failing one only when its count of allowed
 * failures runs out.
 */
using System;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus.Proxy
{
    internal class SimpleRetryPolicy : IQueueRetryPolicy
    {
		const int MaxRetries = 3;
		const float DefaultTimeout = 5f;

		int retryCount = MaxRetries;

        public SimpleRetryPolicy()
        {
        }

        #region IQueueRetryPolicy implementation

        public bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime)
        {
            retryWaitTime = TimeSpan.FromSeconds(DefaultTimeout);
             
            if (!result.HasResult)
            {
                // retryCount starts at 3. The first failure leaves 2 and returns false, the second
                // leaves 1 and returns false, and the third reaches 0 and returns true.
                return  (--retryCount <= 0);
            }
            return true;
        }
        #endregion
    }
}
