// Stand-in for the app store's billing service behind boost purchases. No store is reached: every
// purchase is answered unpaid. Whether boost purchasing is offered comes from the configuration.
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;

namespace Raltero.Platform
{
	public class StoreBillingService : IBoostPurchaseService
	{
		public bool BoostPurchasingAvailable
		{
			get { return ((RalteroConfiguration)RalteroApplication.Instance.RalteroConfiguration).BoostPurchasingAvailable; }
		}

		public void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, AsyncResultHandler<bool> clientHandler)
		{
			Validation.CheckString(productId, "productId");
			RalteroApplication.Instance.DispatchAsyncResult(clientHandler, new AsyncCallResult<bool>(false));
		}
	}
}
