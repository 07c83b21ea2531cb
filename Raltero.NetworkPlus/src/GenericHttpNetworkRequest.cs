/*
 * Builds the HttpWebRequest that Send uses. It sets the method, then Accept and Content-Type (each
 * defaulting to application/json unless the header dictionary overrides it), then every
 * non-restricted header, then any cookies. The single-argument override picks GET, and POST
 * subclasses pass their own method.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Raltero.Utils;

namespace Raltero.NetworkPlus
{
	/// <summary>
	/// A generic http network request class which will do a HTTP GET by default.
	/// </summary>
    public class GenericHttpNetworkRequest:HttpNetworkRequest
    {
		#region implemented abstract members of HttpNetworkRequest
        public GenericHttpNetworkRequest (
            Uri endPoint, 
            AsyncResultHandlerEx clientHandler = null,
            Dictionary<string,object> headers = null) : base(endPoint, clientHandler, headers) {

        }

        [ThreadSafe]
        protected virtual HttpWebRequest CreateWebRequest (Uri endPoint, string method)
        {
            var webRequest = (HttpWebRequest)HttpWebRequest.Create(endPoint);
            webRequest.Method = method;
            // HttpWebRequest accepts restricted headers like these only through its properties.
            // That is why they are read here and then skipped by the IsRestricted check in the
            // loop.
            webRequest.Accept = GetHeader<string>("Accept", "application/json");
            webRequest.ContentType = GetHeader<string>("Content-Type", "application/json");
            foreach (KeyValuePair<string, object> header in Headers)
            {
                if (!IsRestricted(header.Key))
                {
                    if (header.Value != null)
                    {
                        webRequest.Headers.Add(header.Key, header.Value.ToString());
                    }
                    else
                    {
                        webRequest.Headers.Add(header.Key);
                    }
                }
            }
            // HasCookies turns true once the Cookies getter has run, even if nothing was added, so
            // an empty container can still be attached.
            if (HasCookies)
            {
                webRequest.CookieContainer = new CookieContainer();
                webRequest.CookieContainer.Add(Cookies);
            }
            return webRequest;
        }

		[ThreadSafe]
        protected override HttpWebRequest CreateWebRequest (Uri endPoint)
        {
            return CreateWebRequest(endPoint,"GET");
		}
		#endregion
    }
}
