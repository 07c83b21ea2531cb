namespace Raltero.Api {
    /// <summary>
    /// Boost product contract. PlatformProduct ties the boost to the store product used for the
    /// purchase.
    /// </summary>
    public interface IBoost : IRalteroProduct
    {
        /// <summary>
        /// This contains the association to the platform for the purchase.
        /// </summary>
        /// <value>The google play product.</value>
        IPlatformProduct PlatformProduct { get; }

        /// <summary>
        /// Id of the purchase.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Amount of the purchase.
        /// </summary>
        float PurchaseAmount { get; }

        /// <summary>
        /// Warning copy about the bundle when purchased.
        /// </summary>
        string WarningCopy { get; }

        /// <summary>
        /// Purchased message this bundle displays when it is purchased.
        /// </summary>
        string PurchasedMessage { get; }
    }
}
