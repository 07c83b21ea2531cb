namespace Raltero.Api
{
    /// <summary>
    /// The type of analytic collected when a player sucessfully purchases a boost bundle.
    /// </summary>
    public class BoostBundlePurchaseAnalytic : PurchaseAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Api.BoostBundlePurchaseAnalytic"/> class.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="itemName">Item name.</param>
        /// <param name="price">Price.</param>
        /// <param name="ralteroPrice">Raltero price.</param>
        /// <param name="currencyType">Currency type.</param>
        /// <param name="transactionId">Transaction identifier.</param>
        /// <param name="quantity">Quantity.</param>
        public BoostBundlePurchaseAnalytic(string username, string itemName, float price, float ralteroPrice, 
            string currencyType, string transactionId, int quantity = 1) 
            : base(PurchaseEventTypes.Boost, username, itemName, price, ralteroPrice, currencyType, transactionId, null, quantity)
        {
        }
    }
}
