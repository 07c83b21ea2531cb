/*
 * Reads a boost's fields from a key/value dictionary each time a property is read. Every getter
 * goes through GetBoostValue, which returns the given default for a missing key. Otherwise it
 * converts the stored value with Convert.ChangeType, so a value that cannot convert throws instead
 * of falling back. The dictionary is kept as passed, not copied, so later changes to it show in
 * the getters.
 */
using System;
using System.Collections.Generic;


namespace Raltero.Api {
    public class Boost : IBoost
    {
        private const string ProductIdKey = "product_id";
        private const string IdKey = "tbm_id";
        private const string PurchaseAmountKey = "purchase_amount";
        private const string DisplayDescriptionKey = "display_description";
        private const string PurchasedMessageKey = "purchased_message";
        private const string WarningCopyKey = "warning_copy";

        public Boost(Dictionary<string, object> boost)
        {
            BoostData = boost;
        }

        private T GetBoostValue<T>(string key, T defaultValue)
        {
            T value = defaultValue;
            if (BoostData.ContainsKey(key))
            {
                // Converted rather than cast, so a whole purchase amount such as 5 that a parser
                // boxed as Int64 still reads as a double.
                value = (T)Convert.ChangeType(BoostData[key], typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }

        public Dictionary<string, object> BoostData
        { 
            get; 
            private set; 
        }

        public string ProductId
        {
            get
            {
                return GetBoostValue<string>(ProductIdKey, null);
            }
        }

        public int Id
        {
            get
            {
                return (int)GetBoostValue<Int64>(IdKey, 0);
            }
        }

        public float PurchaseAmount
        {
            get
            {
                // Read as double and narrowed to float; a missing key gives 0.
                return (float)GetBoostValue<double>(PurchaseAmountKey, 0.0);
            }
        }

        public float Price
        {
            get
            {
                // Price is the same value as PurchaseAmount; there is no separate price key.
                return PurchaseAmount;
            }
        }

        public string Description
        {
            get
            {
                return GetBoostValue<string>(DisplayDescriptionKey, "");
            }
        }

        public string WarningCopy
        {
            get
            {
                return GetBoostValue<string>(WarningCopyKey, string.Empty);
            }
        }

        public string PurchasedMessage
        {
            get
            {
                return GetBoostValue<string>(PurchasedMessageKey, "");
            }
        }

        public bool IsPurchaseable
        {
            get
            {
                // Purchasable only once a platform product has been assigned through the
                // PlatformProduct setter; the boost data itself plays no part.
                if (PlatformProduct == null)
                    return false;

                return true;
            }
        }

		public RalteroProductType ProductType 
		{
			get { return RalteroProductType.Boost; }
		}

        /// <summary>
        /// Gets the associated platform product for this bundle.
        /// </summary>
        /// <value>The platform product.</value>
        public IPlatformProduct PlatformProduct { get; set; }

        public override string ToString()
        {
            // Returns the display description, or an empty string when that key is absent.
            return Description;
        }
    }
}
