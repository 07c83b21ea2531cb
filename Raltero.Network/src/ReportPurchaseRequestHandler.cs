/*
 * Reports a completed store purchase through "notifyPurchase" and yields true when the reply's
 * result contains "ack". It sends the product id, the formatted price, an optional currency and
 * origin, the event name, the transaction id, the product type and a fresh unique id.
 */
using System;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Json;

namespace Raltero.Network
{
    internal class ReportPurchaseRequestHandler : ProxyRequestHandler
    {
        public ReportPurchaseRequestHandler(IUserSession userSession, String productId, float price, string currencyCode, String transactionId, string origin, string fullEventName, RalteroProductType productType, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportPurchaseMethod, clientHandler)
        {
            this.AddParameter(BundleIdKey, productId);
            // Price goes out as text with two decimals, using the current culture's formatting;
            // for example, 4.5f becomes "4.50" and 0.999f becomes "1.00".
            this.AddParameter(PriceKey, String.Format("{0:0.00}", price));
            // Currency and origin are omitted when null, while the other fields are sent even when
            // null.
            if (currencyCode != null)
            {
                this.AddParameter(CurrencyKey, currencyCode);
            }
            if (origin != null)
            {
                this.AddParameter(OriginKey, origin);
            }

            this.AddParameter(FullEventNameKey, fullEventName);
            this.AddParameter(TransactionKey, transactionId);
            // The enum member name is sent, not its numeric value.
            this.AddParameter(PurchaseTypeKey, productType.ToString());
            // Each handler gets a new 32-character hex string: the GUID's 36-character text with
            // its four hyphens removed.
            this.AddParameter(UniqueKey, Guid.NewGuid().ToString().Replace("-", ""));
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            if (!pcr.Result.ContainsKey(AckKey))
            {
                return AsyncCallResult.False;
            }

            return AsyncCallResult.True;
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            if (!result.GetResult<bool>())
            {
                return "Failed";
            }
            else
            {
                return "Succeeded";
            }
        }
        public override string AuditDescription
        {
            // Reads back the stored product id for the audit line.
            get { return String.Format("ProductId={0}", this.GetParameter(BundleIdKey, (String)null)); }
        }

        private const String RalteroReportPurchaseMethod = "notifyPurchase";
        private const String PriceKey = "price";
        private const String CurrencyKey = "currency";
        private const String BundleIdKey = "bundleId";
        private const String OriginKey = "origin";
        private const String FullEventNameKey = "fullEventName";
        private const String TransactionKey = "transaction";
        private const String PurchaseTypeKey = "purchaseType";
        private const String UniqueKey = "unique";
        private const String AckKey = "ack";
    }
}
