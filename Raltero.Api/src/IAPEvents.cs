/*
 * Defines the event types for purchase analytics and an exception for when boost purchasing is not
 * available. BoostBundlePurchaseAnalytic reports under Boost, and BundlePurchaseAnalytic reports
 * under Bundle.
 */
using System;
using System.Runtime.Serialization;

using Raltero.Utils;
using Raltero.Utils.Json;

namespace Raltero.Api {
	/// <summary>
	/// The purchase event type.
	/// </summary>
	public static class PurchaseEventTypes {
		/// <summary>
		/// Each type's name is the string that AnalyticEvent.Serialize writes under the type key.
		/// </summary>
		public static readonly AnalyticEventType Coin = new AnalyticEventType("Coin");
		public static readonly AnalyticEventType Spin = new AnalyticEventType("Spin");
		public static readonly AnalyticEventType Boost = new AnalyticEventType("Boost");
		public static readonly AnalyticEventType SpinBoost = new AnalyticEventType("SpinBoost");
		public static readonly AnalyticEventType Item = new AnalyticEventType("Item");
		public static readonly AnalyticEventType Bundle = new AnalyticEventType("Bundle");
		public static readonly AnalyticEventType PremiumPath = new AnalyticEventType("PremiumPath");
		public static readonly AnalyticEventType RalteroToken = new AnalyticEventType("RalteroToken");
	}

	/// <summary>
	/// Boost purchasing not available.
	/// </summary>
	[System.Serializable]
	public class BoostPurchasingNotAvailable : System.Exception {

		/// <summary>
		/// Without a message argument, the exception carries the text Boost Purchasing Not
		/// Available.
		/// </summary>
		public BoostPurchasingNotAvailable () : base("Boost Purchasing Not Available")
		{
		}
		public BoostPurchasingNotAvailable (string message) : base(message)
		{
		}
		public BoostPurchasingNotAvailable (string message, System.Exception innerException) : base(message, innerException)
		{
		}
		/// <summary>
		/// Serialization constructor; together with GetObjectData it only passes through to
		/// Exception, since the class adds no fields of its own.
		/// </summary>
		protected BoostPurchasingNotAvailable (SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
		
}
