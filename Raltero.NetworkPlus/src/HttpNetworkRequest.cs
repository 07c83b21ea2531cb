/*
 * Performs one HTTP exchange as a queued network request and turns its outcome into an
 * AsyncCallResult. Send asks the subclass for a configured HttpWebRequest, applies the optional
 * timeout, waits for the response and reads its body as UTF-8 text. Any failure goes instead to
 * the exception overload of CreateResponse, and both overloads are extension points for
 * subclasses. Header and cookie state lives here and is read by subclasses while they build the
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Raltero.Utils;

namespace Raltero.NetworkPlus
{
	/// <summary>
	/// A network request class than can be used to send a HTTP network request.
	/// </summary>
    public abstract class HttpNetworkRequest : NetworkRequest
    {
        #region Abstract Declarations
		/// <summary>
        /// Called to create a HTTPWebRequest for the underlying HTTP request.
        /// </summary>
        [ThreadSafe]
        protected abstract HttpWebRequest CreateWebRequest(Uri endPoint);
        #endregion

        #region Construction/Destruction
        protected HttpNetworkRequest(
            Uri endPoint, 
            AsyncResultHandlerEx clientHandler = null,
            Dictionary<string,object> headers = null) : base(endPoint, clientHandler)
        {
            Headers = headers;
        }

        /// <summary>
        /// These are names HttpWebRequest refuses in its Headers collection. Lookups ignore letter
        /// case, so "content-type" counts as restricted too. Only the keys matter; the values are
        /// null.
        /// </summary>
        protected static readonly Dictionary<string, object> RestrictedHeaders = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase) {
            {"Accept", null},
            {"Content-Type", null},
            {"Content-Length", null},
            {"Connection", null},
            {"Date", null},
            {"Expect", null},
            {"Host", null},
            {"If-Modified-Since", null},
            {"Range", null},
            {"Referer", null},
            {"Transfer-Encoding", null},
            {"User-Agent", null},
            {"Proxy-Connection", null},			
        };
        #endregion

        #region Public Properties

        protected Dictionary<string,object> Headers
        {
            get
            {
                // Created on demand with the same case-insensitive comparer used by the setter's
                // copy, so callers never see a null Headers.
                if (headers == null)
                {
                    headers = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                }
                return headers;
            }
            private set
            {
                if ( value != null )
                {
                    // Copies the caller's dictionary so later additions, such as the Content-Type
                    // added by a subclass constructor, leave it unchanged. Two keys that differ
                    // only in case make this copy throw ArgumentException.
                    value = new Dictionary<string, object>( value, StringComparer.InvariantCultureIgnoreCase );
                }
                headers = value;
            }
        }
        private Dictionary<string,object> headers;
		
		/// <summary>
		/// Returns the stored value cast to T, or defaultValue when the key is absent, matching the
		/// key regardless of case. A key stored with a null value gives null for a reference type
		/// T. A value of another type throws InvalidCastException.
		/// </summary>
		protected T GetHeader<T>(string headerKey, T defaultValue)
		{
            T value = defaultValue;
            object refValue;
            if (Headers.TryGetValue(headerKey, out refValue))
            {
                value = (T)refValue;
            }
            return value;
        }
		
		protected CookieCollection Cookies
        {
            get
            {
                if (cookies == null)
                {
                    cookies = new CookieCollection();
                }
                return cookies;
            }
        }
        private CookieCollection cookies;

        protected bool HasCookies
        {
            // Reads the field rather than the property, so asking does not create the collection.
            get { return cookies != null; }
        }

        private HttpStatusCode StatusCode
        {
            set { statusCode = value; }
        }
        private HttpStatusCode statusCode;
        #endregion

        protected virtual AsyncCallResult CreateResponse(Exception ex)
        {
            return new AsyncCallResult(ex);
        }

        protected virtual AsyncCallResult CreateResponse(HttpWebResponse response)
        {
            StatusCode = response.StatusCode;
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader readStream = new StreamReader(stream, Encoding.UTF8))
                    {
                        return new AsyncCallResult(readStream.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                return new AsyncCallResult(ex);
            }
        }

        protected override AsyncCallResult OnExecute (TimeSpan? timeout)
        {
            return Send(timeout);
        }

        public static bool IsRestricted(string header)
        {
            return RestrictedHeaders.ContainsKey(header);
        }

        /// <summary>
        /// Request failures never escape. GetResponse raises a WebException for non-success status
        /// codes, and that exception, like any other, is routed to CreateResponse(Exception). A
        /// timeout, when given, bounds the request.
        /// </summary>
        [ThreadSafe]
        public override AsyncCallResult Send (TimeSpan? timeout = null)
        {
            AsyncCallResult result;
            try
            {
                var webRequest = CreateWebRequest(EndPoint);
                if (timeout.HasValue)
                {
                    // The timeout is truncated to whole milliseconds: 2.5 s gives 2500, and 0.0019
                    // s gives 1.
                    webRequest.Timeout = (int)timeout.Value.TotalMilliseconds;
                }
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    // Cancellation is checked only after a response has arrived. A request
                    // cancelled mid-flight still completes its HTTP exchange before the cancel
                    // result replaces the normal one.
                    if (IsCanceled)
                    {
                        result = CreateCancelResult();
                    }
                    else
                    {
                        result = CreateResponse(webResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the request, from GetResponse and from a subclass's
                // CreateResponse all end up here.
                result = CreateResponse(ex);
                // A status error carries the server's response, which is released here.
                var webException = ex as WebException;
                if (webException != null && webException.Response != null)
                {
                    webException.Response.Close();
                }
            }
            return result;
        }
    }
}
