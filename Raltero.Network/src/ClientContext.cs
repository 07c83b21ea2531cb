using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Where proxy requests go and the secret they are signed with.
    /// </summary>
    public class ClientContext
    {
        public ClientContext(string proxyServerUrl, string secretKey)
        {
            ProxyServerUrl = Validation.CheckString(proxyServerUrl, "proxyServerUrl");
            SecretKey = Validation.CheckString(secretKey, "secretKey");
        }

        public string ProxyServerUrl { get; private set; }

        public string SecretKey { get; private set; }

        /// <summary>
        /// A request outside any session, such as a registration or a launch report.
        /// </summary>
        public Dictionary<string, object> CreateProxyRequest(string method, string context, Dictionary<string, object> parameters)
        {
            Validation.CheckString(method, "method");
            return new Dictionary<string, object>
            {
                { "method", method },
                { "context", context },
                { "timestamp", (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds },
                { "params", parameters }
            };
        }

        public Dictionary<string, object> CreateProxyRequest(IUserSession userSession, string context, string method, Dictionary<string, object> parameters)
        {
            Validation.CheckNotNull(userSession, "userSession");
            var request = CreateProxyRequest(method, context, parameters);
            request["session_id"] = userSession.SessionId;
            return request;
        }

        /// <summary>
        /// Signs the game and raltero requests of a proxy form; signedText is the form text that
        /// was signed.
        /// </summary>
        public string CreateSignature(IDictionary<string, object> formParams, string sessionId, out string signedText)
        {
            // The signed text is "game_request=<json>&raltero_request=<json>&", followed by the
            // secret key, the session id if any, and the timestamp. The server must rebuild
            // exactly these bytes, so any change to order, serialization or the trailing '&'
            // breaks verification.
            var sb = new StringBuilder();
            // The ordered version of the form body is ONLY the game/raltero request data.
            object gameRequest;
            if (formParams.TryGetValue("game_request", out gameRequest))
            {
                sb.AppendFormat("game_request={0}&", Json.Serialize(gameRequest));
            }
            object ralteroRequest = formParams["raltero_request"];
            object ralteroTimestamp = ((IDictionary)ralteroRequest)["timestamp"];
            sb.AppendFormat("raltero_request={0}&", Json.Serialize(ralteroRequest));
            signedText = sb.ToString();

            // The string to be signed for the signature is the request data, plus secret key, session key and a timestamp
            // in a specific order.
            var strToSign = new StringBuilder();
            strToSign.Append(SecretKey);
            if (sessionId != null)
            {
                strToSign.Append(sessionId);
            }
            // The timestamp is appended as the JSON that is posted, so the server reads the same
            // text on any culture.
            strToSign.Append(Json.Serialize(ralteroTimestamp));

            // The hex MD5 of the payload plus strToSign becomes the HMAC key, and strToSign alone
            // is the HMAC input.
            var key = CryptoUtility.ByteArrayToHexString(CryptoUtility.ComputeMd5Hash(sb.ToString() + strToSign));

            return CryptoUtility.HMACUsingSHA256(strToSign.ToString(), key, false);
        }
    }
}
