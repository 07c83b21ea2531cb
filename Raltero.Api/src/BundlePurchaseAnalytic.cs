namespace Raltero.Api
{
    /// <summary>
    /// Represents a bundle purchase analytic.
    /// </summary>
    public class BundlePurchaseAnalytic : PurchaseAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.BundlePurchaseAnalytic"/> class.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="bundleId">Bundle identifier.</param>
        /// <param name="price">Price.</param>
        /// <param name="ralteroPrice">Raltero price.</param>
        /// <param name="currencyCode">Currency code.</param>
        /// <param name="transactionId">Transaction identifier.</param>
        /// <param name="origin">Origin.</param>
        /// <param name="quantity">Quantity.</param>
        public BundlePurchaseAnalytic(string username, string bundleId, float price, float ralteroPrice, 
            string currencyCode, string transactionId, string origin = null, int quantity = 1) : base(PurchaseEventTypes.Bundle, username, bundleId, price, ralteroPrice, currencyCode, transactionId, origin, quantity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Api.BundlePurchaseAnalytic"/> class.
        /// </summary>
        /// <param name="eventVerb">Event verb.</param>
        /// <param name="username">Username.</param>
        /// <param name="bundleId">Bundle identifier.</param>
        /// <param name="price">Price.</param>
        /// <param name="ralteroPrice">Raltero price.</param>
        /// <param name="currencyCode">Currency code.</param>
        /// <param name="transactionId">Transaction identifier.</param>
        /// <param name="origin">Origin.</param>
        /// <param name="quantity">Quantity.</param>
        public BundlePurchaseAnalytic(AnalyticEventVerb eventVerb, string username, string bundleId, float price, 
            float ralteroPrice, string currencyCode, string transactionId, string origin = null, int quantity = 1) 
            : base(PurchaseEventTypes.Bundle, eventVerb, username, bundleId, price, ralteroPrice, currencyCode, transactionId, origin, quantity)
        {
        }
    }
}
