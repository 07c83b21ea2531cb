/*
 * Sends a dictionary of form parameters as a URL-encoded POST. The body text is built from
 * FormParams by a helper, encoded as UTF-8, and written by the base class. Subclasses may change
 * FormParams or override CreateFormBody before the send.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Raltero.Utils;
using MiniJSON;
using System;

namespace Raltero.NetworkPlus
{
    public class HttpFormPostRequest : AbstractHttpPostRequest
    {
        public HttpFormPostRequest(
            string endPoint, 
            Dictionary<string,object> formParams,
            AsyncResultHandlerEx clientHandler = null,
            Dictionary<string,object> headers = null) : this(new Uri(endPoint), formParams, clientHandler, headers)
        {

        }

        public HttpFormPostRequest (
            Uri endPoint, 
            Dictionary<string,object> formParams, 
            AsyncResultHandlerEx clientHandler = null,
            Dictionary<string,object> headers = null) : base(endPoint, clientHandler, headers)
        {
            FormParams = formParams;
            // Headers is a case-insensitive copy, so Add throws if the caller's headers already
            // hold Content-Type in any letter case. Once added, this value replaces the
            // application/json default when the request is built.
            Headers.Add("Content-Type","application/x-www-form-urlencoded");
        }

        protected Dictionary<string,object> FormParams { get; set; }

        protected virtual StringBuilder CreateFormBody()
        {
            return Raltero.Network.ProxyClientHelpers.CreateFormBody(FormParams);
        }

        protected override byte[] GetBody ()
        {
            return Encoding.UTF8.GetBytes(CreateFormBody().ToString());
		}
    }
}
