/*
 * Sends a platform purchase to the "purchaseTokens" proxy method, together with the payment
 * context, billing version and game keyword. A reply holding both "balance" and "product_ids" is
 * turned into a VerifiedReceipt. A missing field throws, and the base CreateResult reports that as
 * an InvalidResponse error.
 */
using System;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{ 
    internal class PurchaseTokensRequestHandler : ProxyRequestHandler
    {
        public PurchaseTokensRequestHandler(IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, AsyncResultHandler clientHandler)
            : base(userSession, RalteroPurchaseTokens, clientHandler)
        {
            this.AddParameter(PaymentContextKey, paymentContext);
            this.AddParameter(InAppBillingVersionKey, inAppBillingVersion);
            this.AddParameter(GameKeywordKey, gameKeyword);
            // The purchase's own entries are merged without overwriting, so they cannot replace
            // the three parameters set above.
            this.AddParameters(purchase);
        }

        private string PaymentContext
        {
            // Returns "" only when no paymentContext was stored; a null passed to the constructor
            // is stored and returned as null.
            get { return this.GetParameter<string>(PaymentContextKey, ""); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            // Both fields are checked before the receipt is built, and the ArgumentException
            // raised is caught by CreateResult and turned into an InvalidResponse result.
            if (!pcr.Result.ContainsKey(BalanceKey))
            {
                throw new ArgumentException(String.Format("Expecting response/result to contain field '{0}'", BalanceKey));
            }

            if (!pcr.Result.ContainsKey(ProductIdsKey))
            {
                throw new ArgumentException(String.Format("Expecting response/result to contain field '{0}'", ProductIdsKey));
            }

            return new AsyncCallResult(new VerifiedReceipt(pcr.Result));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            // Reads back the VerifiedReceipt that CreateResultHelper placed in the result.
            VerifiedReceipt receipt = result.GetResult<VerifiedReceipt>();
            return String.Format("User's new token balance = {0}", receipt.TokenBalance.ToString());
        }

        public override string AuditDescription
        {
            get { return String.Format("Purchase Tokens: user={0}, paymentContext={1}", this.UserSession.Username, this.PaymentContext); }
        }

        private const String RalteroPurchaseTokens = "purchaseTokens";
        private const String PaymentContextKey = "paymentContext";
        private const String InAppBillingVersionKey = "inAppBillingVersion";
        private const String BalanceKey = "balance";
        private const String ProductIdsKey = "product_ids";
        private const String GameKeywordKey = "game_keyword";
    }
}
