using Raltero.Utils;
using Raltero.Api;
using System;
using System.Collections.Generic;

namespace Raltero.Network
{
	/// <summary>
	/// Verified receipt.
	/// </summary>
	public class VerifiedReceipt : IVerifiedReceipt
	{
		/// <summary>
		/// The product ids key.
		/// </summary>
		private const string ProductIdsKey = "product_ids";

		/// <summary>
		/// The token balance key.
		/// </summary>
		private const string TokenBalanceKey = "balance";

		/// <summary>
		/// The duplicate key.
		/// </summary>
		private const string DuplicateKey = "duplicate";

		/// <summary>
		/// Gets or sets the token balance.
		/// </summary>
		/// <value>The token balance.</value>
		public long TokenBalance {get; private set;}

		/// <summary>
		/// Gets or sets the product ids.
		/// </summary>
		/// <value>The product ids.</value>
		public IList<string> ProductIds {get; private set;}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is a duplicate.
		/// </summary>
		/// <value><c>true</c> if this instance is duplicate; otherwise, <c>false</c>.</value>
		public bool Duplicate {get; private set;}

		/// <summary>
		/// Initializes a new instance of the <see cref="Raltero.Network.VerifiedReceipt"/> class.
		/// </summary>
		/// <param name="receiptData">Receipt data.</param>
		public VerifiedReceipt(Dictionary<string, object> receiptData)
		{
			Validation.CheckNotNull(receiptData, "receiptData");
			// Product ids and balance are required; a missing one fails validation before any
			// parsing.
			Validation.CheckContainsKey(receiptData, ProductIdsKey);
			Validation.CheckContainsKey(receiptData, TokenBalanceKey);

			var ids = new List<string>();
			var products = (IList<object>) receiptData[ProductIdsKey];
			// Every element must be a string; any other element type throws InvalidCastException.
			foreach (string productId in products)
			{
				ids.Add(productId);
			}

			ProductIds = ids;

			// The unboxing cast requires the balance to be boxed as a long exactly; an int or
			// double throws.
			TokenBalance = (long) receiptData[TokenBalanceKey];

			object val = null;
			if(!receiptData.TryGetValue(DuplicateKey, out val))
			{
				Duplicate = false;
			}

			// When the key is missing, val is null and Convert.ToBoolean(null) returns false, so
			// the result is still not a duplicate.
			Duplicate = Convert.ToBoolean(val);
		}
	}
}
