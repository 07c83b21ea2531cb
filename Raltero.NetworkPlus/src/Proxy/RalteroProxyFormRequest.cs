using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Raltero.Network;
using Raltero.Utils;
using Raltero.Utils.Audit;
using MiniJSON;

namespace Raltero.NetworkPlus.Proxy
{
    /// <summary>
    /// Proxy form post request.
    /// </summary>
    public class RalteroProxyFormRequest : HttpFormPostRequest
    {
        #region Construction/Destruction

        /// <summary>
        /// The base gets null form parameters, and the real ones are set below. game_request is
        /// optional. raltero_request is required and must be an IDictionary holding "timestamp",
        /// because CreateSignature reads it.
        /// </summary>
        public RalteroProxyFormRequest(ClientContext clientContext,
                                   ProxyRequestHandler requestHandler,
                                   AuditHelper auditHelper)
            : base(clientContext.ProxyServerUrl, null, requestHandler.ClientHandler)
        {
            ClientContext = clientContext;
            RequestHandler = requestHandler;
            AuditHelper = auditHelper;

            FormParams = ProxyClientHelpers.CreateFormParams(clientContext, requestHandler);
        }

        #endregion

        #region Public Properties
        private ClientContext ClientContext { get; set; }
        private AuditHelper AuditHelper { get; set; }

        public ProxyRequestHandler RequestHandler { get; private set; }
        public ProxyClientResponse ProxyResponse { get; private set; }
        #endregion

        #region HttpNetworkRequest Overrides

        /// <summary>
        /// Both a read body and a read failure become a ProxyResponse, so
        /// RequestHandler.CreateResult always receives the same shape. The raw response is audited
        /// only when a helper was supplied.
        /// </summary>
        protected override AsyncCallResult CreateResponse(HttpWebResponse response)
        {
			AsyncCallResult result = base.CreateResponse(response); // This reads the response into a string
            
            if (result.HasResult)
            {
                ProxyResponse = new ProxyClientResponse(result.GetResult<string>());
            }
            else
            {
                ProxyResponse = new ProxyClientResponse(new ProxyClientException("Proxy Request Error: " + RequestHandler.GetType().Name, result.Exception));
            }
            
            string auditDescription;
            var proxyResult = RequestHandler.CreateResult(ProxyResponse, out auditDescription);
            if ( AuditHelper != null )
            {
                AuditHelper.AuditDebug(RequestHandler.AuditAction, ProxyClient.RawResponseVerb, ProxyResponse.RawResponse);
            }
            return proxyResult;
        }

        /// <summary>
        /// Transport failures take the same route as read failures, so callers see a
        /// ProxyClientException in either case.
        /// </summary>
        protected override AsyncCallResult CreateResponse (Exception ex)
        {
            ProxyResponse = new ProxyClientResponse(new ProxyClientException("Proxy Request Error: " + RequestHandler.GetType().Name, ex));
            string auditDescription;
            return RequestHandler.CreateResult(ProxyResponse, out auditDescription);
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Create the proxy request sigature.
        /// 
        /// NOTE: The data posted to the server is the ordered verison of the form params.  Since signatures
        /// must be unique, the decimal within 'timestamp' float will always make the request unique.  As a result
        /// take the time to ensure that the posted data is a reliable origin of the signature as any change in the 
        /// signature algorithm may break signature checks on the server.
        /// </summary>
        /// <returns>The signature.</returns>
        private string CreateSignature()
        {
            string signedText;
            string signature = ClientContext.CreateSignature(FormParams, RequestHandler.SessionId, out signedText);
            if ( AuditHelper != null )
            {
                AuditHelper.AuditDebug(RequestHandler.AuditAction, ProxyClient.RawRequestVerb, signedText);
            }
            return signature;
        }
        #endregion

        #region Overrides
        protected override StringBuilder CreateFormBody()
        {
            // The signature is added only once, so rebuilding the body on a retry keeps the first
            // signature. It is computed before being added, so it never signs itself.
            if (!FormParams.ContainsKey("signature"))
            {
                FormParams.Add("signature", CreateSignature());
            }

            return base.CreateFormBody();
        }
        #endregion
    }
}
