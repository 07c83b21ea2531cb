// Stand-in for the app store's billing service behind boost purchases. No store is reached: every
// purchase is answered unpaid.
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;

namespace Raltero.Platform
{
	public class StoreBillingService : IBoostPurchaseService
	{
		public bool BoostPurchasingAvailable { get { return true; } }

		public void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, AsyncResultHandler<bool> clientHandler)
		{
			Validation.CheckString(productId, "productId");
			RalteroApplication.Instance.DispatchAsyncResult(clientHandler, new AsyncCallResult<bool>(false));
		}
	}
}
