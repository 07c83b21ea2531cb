/*
 * Turns a request into a POST whose body comes from the subclass. The base class builds and
 * configures the HttpWebRequest, then the bytes from GetBody are written into it before it is
 * returned for sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Raltero.Utils;

namespace Raltero.NetworkPlus
{
    public abstract class AbstractHttpPostRequest:GenericHttpNetworkRequest
    {
		#region implemented abstract members of GenericHttpNetworkRequest
        protected abstract byte[] GetBody();

        protected AbstractHttpPostRequest (
            Uri endPoint, 
            AsyncResultHandlerEx clientHandler = null,
            Dictionary<string,object> headers = null ) : base(endPoint, clientHandler, headers) {

        }

        [ThreadSafe]
        protected override HttpWebRequest CreateWebRequest (Uri endPoint)
        {
            var httpWebRequest = base.CreateWebRequest(endPoint,"POST");
            // The request stream is opened and filled here, before Send asks for the response. The
            // finally closes it even when GetBody or Write throws.
            Stream requestStream = httpWebRequest.GetRequestStream();
            try
            {
                byte[] body = GetBody();
                requestStream.Write(body, 0, body.Length);
            }
            finally
            {
                requestStream.Close();
            }
            return httpWebRequest;
		}
		#endregion
    }
}
