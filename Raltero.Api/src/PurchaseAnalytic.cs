/*
 * Builds a purchase-class analytic event whose values live in the base event's keyed data, not in
 * backing fields. The shorter constructor passes Success as the verb to the full one. The full
 * constructor validates its inputs and substitutes the default currency, then writes each value
 * through a private setter into the indexer. Each getter reads the value back from that data by
 * the same key. Two getters supply a value when their key is absent.
 */
namespace Raltero.Api
{
    using Raltero.Utils;
    /// <summary>
    /// Purchase event data stored under fixed keys. A null currency code becomes USD.
    /// </summary>
    public class PurchaseAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Defaults the verb to Success, which makes a transaction id mandatory.
        /// </summary>
        public PurchaseAnalytic(
            AnalyticEventType eventType,
            string username,
            string bundleId,
            float price,
            float ralteroPrice,
            string currencyCode,
            string transactionId,
            string origin = null,            
            int quantity = 1) : this(eventType, AnalyticEventVerb.Success, username, bundleId, price, ralteroPrice, currencyCode, transactionId, origin, quantity)
        {            
        }

        /// <summary>
        /// The base call fixes the event class to Purchase, while the caller chooses the type and
        /// the verb.
        /// </summary>
        public PurchaseAnalytic(
            AnalyticEventType eventType,
            AnalyticEventVerb eventVerb,
            string username,
            string bundleId,
            float price,
            float ralteroPrice,
            string currencyCode,
            string transactionId,
            string origin = null,            
            int quantity = 1)
            : base(AnalyticEventClass.Purchase, eventType, eventVerb)
        {
            // Username and bundle id are checked for every verb, before this constructor writes
            // anything into the event data.
            Validation.CheckString(username, "username");
            Validation.CheckString(bundleId, "bundleId");
            // Non-success verbs, such as a failed purchase, may have no transaction id.
            if (eventVerb == AnalyticEventVerb.Success)
            {
                Validation.CheckString(transactionId, "transactionId");
            }
            
            // Only null is replaced, so an empty currency string is stored as given.
            if (currencyCode == null)
            {
                currencyCode = DefaultCurrencyCode;
            }
            
            // These assignments go through the private setters, so each one becomes an entry under
            // its key constant rather than a field.
            Username = username;
            BundleId = bundleId;
            CurrencyCode = currencyCode;
            Price = price;
            RalteroPrice = ralteroPrice;
            // For a non-Success verb this can be null, and it is then stored as null.
            TransactionId = transactionId;
            Origin = origin;            
            // An explicit quantity of 0 is stored and read back as 0. The getter's fallback of 1
            // applies only when the key is missing.
            Quantity = quantity;
        }

        public string Username
        {
            get { return GetData<string>(UsernameKey); }
            private set { this[UsernameKey] = value; }
        }

        public string BundleId
        {
            get { return GetData<string>(BundleIdKey); }
            private set { this[BundleIdKey] = value; }
        }

        public string CurrencyCode
        {
            // Falls back to USD when the key is absent, which matches the default the constructor
            // writes.
            get { return GetData<string>(CurrencyCodeKey, DefaultCurrencyCode); }
            private set { this[CurrencyCodeKey] = value; }
        }

        public string TransactionId
        {
            get { return GetData<string>(TransactionIdKey); }
            private set { this[TransactionIdKey] = value; }
        }

        public float Price
        {
            get { return GetData<float>(PriceKey); }
            private set { this[PriceKey] = value; }
        }

        public float RalteroPrice
        {
            get { return GetData<float>(RalteroPriceKey); }
            private set { this[RalteroPriceKey] = value; }
        }

        public int Quantity
        {
            // Reads as 1 when no quantity was stored.
            get { return GetData<int>(QuantityKey, 1); }
            private set { this[QuantityKey] = value; }
        }

        public string Origin
        {
            get { return GetData<string>(OriginKey); }
            private set { this[OriginKey] = value; }
        }

        /// <summary>
        /// These strings are the entry names in the event data. Renaming one changes the key that
        /// data is stored under.
        /// </summary>
        private const string DefaultCurrencyCode = "USD";
        private const string UsernameKey = "username";
        private const string BundleIdKey = "bundleId";
        private const string CurrencyCodeKey = "currencyCode";
        private const string TransactionIdKey = "transactionId";
        private const string PriceKey = "price";
        private const string RalteroPriceKey = "ralteroPriceUsd";
        private const string QuantityKey = "quantity";
        private const string OriginKey = "origin";
    }
}
