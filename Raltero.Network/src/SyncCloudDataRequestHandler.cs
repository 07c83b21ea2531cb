/*
 * Sends a key, a JSON payload text and a sync action to the "syncCloudData" proxy method, and
 * returns the reply's "responsepayload" string. A null payload in the reply becomes an empty
 * string. A missing key or a non-string value throws, and CreateResult reports that as
 * InvalidResponse.
 */
using System;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    internal class SyncCloudDataRequestHandler : ProxyRequestHandler
    {
        public SyncCloudDataRequestHandler(IUserSession userSession, String key, String jsonPayload, CloudSyncAction action, AsyncResultHandler clientHandler)
            : base(userSession, SyncCloudDataMethod, clientHandler)
        {
            this.AddParameter(KeyKey, key);
            this.AddParameter(PayloadKey, jsonPayload);
            // The CloudSyncAction member name is sent, not its number.
            this.AddParameter(ActionKey, action.ToString());
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            // For example, {"responsepayload":null} yields "", while a result without that key
            // throws KeyNotFoundException.
            String payloadData = (String)pcr.Result[ResponsePayloadKey] ?? "";

            return new AsyncCallResult(payloadData);
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            if (!result.HasResult)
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
            get { return "Sync cloud data for user."; }
        }

        private const String SyncCloudDataMethod = "syncCloudData";
        private const String KeyKey = "key";
        private const String ActionKey = "action";
        private const String PayloadKey = "payload";
        private const String ResponsePayloadKey = "responsepayload";
    }
}
