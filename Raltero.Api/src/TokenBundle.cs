/*
 * Presents a dictionary of bundle data as a token bundle product. Each property reads the
 * dictionary on demand through GetBundleValue and falls back to a default when a key is missing.
 * The bundle counts as purchasable only once PlatformProduct has been assigned from outside.
 */
namespace Raltero.Api
{
    using System.Collections.Generic;

    public class TokenBundle : IRalteroProduct, ITokenBundle 
    {
        public TokenBundle(Dictionary<string, object> bundleData)
        {
            // The dictionary reference itself is stored, so later changes to it show up in the
            // properties.
            Bundle = bundleData;
        }

        public Dictionary<string, object> Bundle { get; private set; }
        public string ProductId { get { return GetBundleValue(ProductIdKey, (string) null); } }
        /// <summary>
        /// Whole numbers must be stored as boxed long and amounts as boxed double, because the
        /// unboxing cast in GetBundleValue needs the exact type; for example 5L reads back as 5.
        /// </summary>
        public int Id { get { return (int)GetBundleValue(IdKey, 0L); } }        
        public float PurchaseAmount { get { return (float)GetBundleValue(PurchaseAmountKey, 0.0d); } }        
        /// <summary>
        /// Price is only another name for PurchaseAmount.
        /// </summary>
        public float Price { get { return PurchaseAmount; } }
        public int PaidTokens { get { return (int)GetBundleValue(PaidTokensKey, 0L); } }
        public int FreeTokens { get { return (int)GetBundleValue(FreeTokensKey, 0L); } }
        public int TotalTokens { get { return (int)GetBundleValue(TotalTokensKey, 0L); } }
        public int Oodles { get { return (int)GetBundleValue(OodlesKey, 0L); } }
        public string Description { get { return GetBundleValue(DisplayDescriptionKey, ""); } }
        public string WarningCopy
        {
            get { return string.Empty; }
        }
        public string PurchasedMessage { get { return GetBundleValue(PurchasedMessageKey, ""); } }
        public bool IsPurchaseable
        {
            get
            {
                // True exactly when a platform product has been attached.
                if (PlatformProduct == null) return false;
                return true;
            }
        }

        public RalteroProductType ProductType
        {
            get { return RalteroProductType.TokenBundle; }
        }

        public IPlatformProduct PlatformProduct { get; set; }

        /// <summary>
        /// A key that is present wins over the default even when its value is null, which gives
        /// null for string results.
        /// </summary>
        private T GetBundleValue<T>(string key, T defaultValue)
        {
            T value = defaultValue;
            if (Bundle.ContainsKey(key)) value = (T)Bundle[key];
            return value;
        }

        public override string ToString()
        {
            // Returns the product id, which is null when the bundle data has no product_id.
            return ProductId;
        }

        #region JSON bundle keys
        private const string ProductIdKey = "product_id";
        private const string IdKey = "tbm_id";
        private const string PurchaseAmountKey = "purchase_amount";
        private const string PaidTokensKey = "paid_tokens";
        private const string FreeTokensKey = "free_tokens";
        private const string TotalTokensKey = "total_tokens";
        private const string OodlesKey = "oodles";
        private const string DisplayDescriptionKey = "display_description";
        private const string PurchasedMessageKey = "purchased_message";
        private const string DisplayOrderKey = "display_order";
        #endregion

    }
}
