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
    /// Request building shared by the proxy clients.
    /// </summary>
    public static class ProxyClientHelpers
    {
        /// <summary>
        /// The context names as the server reads them, for example "RALTERO, Gartania"; null for
        /// none.
        /// </summary>
        public static string MapProxyContextType(ProxyContextType? contextType)
        {
            return contextType.HasValue ? contextType.Value.ToString() : null;
        }

        /// <summary>
        /// The form fields of a proxy request: the handler's game request, if any, and its
        /// raltero request.
        /// </summary>
        public static Dictionary<string, object> CreateFormParams(ClientContext clientContext, ProxyRequestHandler requestHandler)
        {
            var formParams = new Dictionary<string, object>();
            var gameRequest = requestHandler.GetGameRequest();
            if (gameRequest != null)
            {
                formParams.Add("game_request", gameRequest);
            }
            var ralteroRequest = requestHandler.GetProxyRequest(clientContext);
            Validation.CheckNotNull(ralteroRequest, "ralteroRequest");
            formParams.Add("raltero_request", ralteroRequest);
            return formParams;
        }

        /// <summary>
        /// URL-encodes the fields; dictionaries go as JSON text.
        /// </summary>
        public static StringBuilder CreateFormBody(IEnumerable<KeyValuePair<string, object>> formParams)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string,object> kvp in formParams)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.AppendFormat("{0}=", Uri.EscapeDataString(kvp.Key));
                if (kvp.Value != null)
                {
                    if (kvp.Value is IDictionary)
                    {
                        sb.AppendFormat("{0}", Uri.EscapeDataString(Json.Serialize(kvp.Value)));
                    }
                    else
                    {
                        sb.AppendFormat("{0}", Uri.EscapeDataString(kvp.Value.ToString()));
                    }
                }
            }
            return sb;
        }
    }
}
