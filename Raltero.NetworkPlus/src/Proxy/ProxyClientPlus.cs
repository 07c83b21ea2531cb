/*
 * Runs proxy traffic on two NetworkQueues, one for analytics and one for REST pass-through calls,
 * each drained by its own background reader thread. Public methods wrap their arguments in a
 * request handler inside a RalteroProxyFormRequest and insert it on the matching queue. After a
 * worker sends the request, the reader thread takes it, builds the final result, audits success or
 * failure and dispatches the result to the client handler. OnStart must run before any request
 * method because it creates the queues, and OnStop closes both abruptly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Queue;
using Raltero.Utils.Services;

namespace Raltero.NetworkPlus.Proxy
{
    /// <summary>
    /// An extension to ProxyClient
    /// </summary>
    public class ProxyClientPlus : IProxyClientPlus, IServiceExtender
    {
        /// <summary>
        /// Signature of the per-queue callback to which ReaderThread hands each finished request.
        /// </summary>
        private delegate void NetworkResponseHandler(NetworkRequest response);
        private AuditHelper auditHelper;
        /// <summary>
        /// Both queue fields stay null until OnStart, and each OnStart call replaces them with new
        /// queues.
        /// </summary>
        private NetworkQueue analyticsQueue;
        private NetworkQueue proxyQueue;

        public ProxyClientPlus(ClientContext clientContext)
        {
            Validation.CheckNotNull(clientContext, "clientContext");
            ClientContext = clientContext;
        }

        #region Public Properties

        public ClientContext ClientContext { get; private set; }
        #endregion

        #region IServiceExtender

        /// <summary>
        /// Each queue is created before its reader thread starts, and the analytics queue comes up
        /// before the proxy queue.
        /// </summary>
        public void OnStart(IServiceDiscovery serviceProvider)
        {
            StartAnalyticsQueue();
            StartProxyQueue();
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            // Close(false) cancels pending operations and closes the response queue, which
            // releases a reader blocked in ReadResponse. ReaderThread then stops on
            // QueueClosedException.
            StopAnalyticsQueue();
            StopProxyQueue();
        }
        #endregion

        #region Analytics Queue Management
        private void StartAnalyticsQueue()
        {
            analyticsQueue = new NetworkQueue("proxyAnalytics", new AnalyticsQueuePolicy());
            var thread = CreateReaderThread("Analytics Queue Reader", () => ReaderThread(analyticsQueue, ResponseHandler));
            thread.Start();
        }
        
        private void StopAnalyticsQueue()
        {
            analyticsQueue.Close(false);
        }
        #endregion

        #region Proxy Queue Management
        private void StartProxyQueue()
        {
            // REST calls get their own queue with ProxyQueuePolicy, so they never wait behind
            // analytics items.
            proxyQueue = new NetworkQueue("proxyGeneral", new ProxyQueuePolicy());
            var thread = CreateReaderThread("Proxy Queue Reader", () => ReaderThread(proxyQueue, ResponseHandler));
            thread.Start();
        }
        
        private void StopProxyQueue()
        {
            proxyQueue.Close(false);
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Created on first use.
        /// </summary>
        private AuditHelper AuditHelper
        {
            get
            {
                if (auditHelper == null)
                {
                    auditHelper = new AuditHelper(this);
                }
                return auditHelper;
            }
        }

        /// <summary>
        /// Rebuilds the result from the ProxyResponse stored during the send, not from the
        /// request's own Response. Success is audited with the handler's severity, a Success verb
        /// and its description; failure is audited as an Error with the exception text.
        /// </summary>
        private AsyncCallResult GenericProxyResponseHandler(RalteroProxyFormRequest proxyRequest)
        {
            string auditDescription;
            var asyncResult = proxyRequest.RequestHandler.CreateResult(proxyRequest.ProxyResponse, out auditDescription);
            // The failure branch reads asyncResult.Exception, so CreateResult is expected to set
            // an exception on every result that has no value.
            if (asyncResult.HasResult )
            {
                AuditHelper.Audit(proxyRequest.RequestHandler.AuditSeverity, proxyRequest.RequestHandler.AuditAction, AnalyticEventVerb.Success, auditDescription);
            }
            else
            {
                // Failures are audited at Error severity, whatever severity the handler declares
                // for success.
                AuditHelper.Audit(AuditSeverity.Error, proxyRequest.RequestHandler.AuditAction, AnalyticEventVerb.Failed, asyncResult.Exception.ToString(), asyncResult.Exception);
            }
            return asyncResult;
        }

        /// <summary>
        /// Apply generic handling of result/failure and call the client specific handler on the dispatch thread.
        /// </summary>
        private void CallResponseHandlers(RalteroProxyFormRequest proxyRequest)
        {
            AsyncCallResult result = null;
            try
            {
                // Any exception from CreateResult or from auditing becomes an InternalError
                // ProxyClientException, so the client still receives a result.
                result = GenericProxyResponseHandler(proxyRequest);
            }
            catch (Exception ex)
            {
                result = new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InternalError,"Unexpected internal error: " + ex.Message, ex));
            }

            // It is theorectically possible to throw from the client handler, so handler the exception here to prevent
            // the read thread from throwing
            if (proxyRequest.RequestHandler.ClientHandler != null)
            {
                try
                {
                    RalteroApplication.Instance.DispatchAsyncResult(proxyRequest.RequestHandler.ClientHandler, result, proxyRequest);
                }
                catch (Exception ex)
                {
                    AuditHelper.Audit(proxyRequest.RequestHandler.AuditAction, ProxyClient.ClientErrorVerb, ex);
                }
            }
        }

        /// <summary>
        /// Swallow analytics reporting errors.
        /// </summary>
        private void DefaultHandler(AsyncCallResult result)
        {
            // No additional processing required.
        }

        /// <summary>
        /// The cast yields null for any request that is not a RalteroProxyFormRequest; both queues
        /// only receive that type from this class.
        /// </summary>
        private void ResponseHandler(NetworkRequest networkRequest)
        {
            CallResponseHandlers(networkRequest as RalteroProxyFormRequest);
        }
        #endregion

        #region Background Reading

        /// <summary>
        /// Create a background reader thread, but don't start it.
        /// </summary>
        /// <returns>The reader thread.</returns>
        /// <param name="name">Name.</param>
        /// <param name="threadStart">Thread start.</param>
        private static Thread CreateReaderThread(string name, ThreadStart threadStart)
        {
            Thread thread = new Thread(threadStart);
            thread.Name = name;
            // The thread runs in the background, so a reader blocked on an empty queue does not
            // keep the process from exiting.
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Normal;
            return thread;
        }

        /// <summary>
        /// Thread to process and report the proxy results.
        /// 
        /// During a queue close, this will drain the queue of any pending responses.  The thread ends when the
        /// queue is closed; any other unexpected exception is logged and reading continues.
        /// </summary>
        private void ReaderThread(NetworkQueue queue, NetworkResponseHandler responseHandler)
        {
            while (true)
            {
                try
                {
                    // With no timeout given, this waits until a finished request is available.
                    responseHandler(queue.ReadResponse());
                }
                catch (QueueClosedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Logging and continuing, rather than breaking, keeps one bad response from
                    // stopping delivery of the rest.
                    RalteroApplication.LogWarning("Unexpected exception in ProxyClient: {0}", ex);
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Wraps the data in a ReportAnalyticRequestHandler whose client callback is DefaultHandler
        /// and inserts it on the analytics queue. The insert may block while that queue holds its
        /// 200-item limit.
        /// </summary>
        public void ReportAnalytic(IUserSession userSession, IEnumerable<KeyValuePair<string,object>> analyticData)
        {
            // Passing AuditHelper lets the request record its raw signed text and raw response
            // while a worker thread sends it.
            analyticsQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext, new ReportAnalyticRequestHandler(userSession,
                                                                analyticData, 
                                                                DefaultHandler),AuditHelper));
        }

        public void ReportAnalytic(IUserSession userSession, IAnalyticEvent analyticEvent)
        {
			// The event is serialized into key/value pairs here, on the caller's thread, before it
			// is queued.
			ReportAnalytic(userSession, analyticEvent.Serialize());
        }
		
		/// <summary>
		/// The REST methods differ only in verb, parameters and handler type. The
		/// AsyncResultHandler and AsyncResultHandlerEx overloads hand the handler to
		/// RestPassThroughRequestHandler unchanged, and a GET sends null parameters.
		/// </summary>
		public void RestGetRequest(String restEndpoint, IUserSession userSession, AsyncResultHandler clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext, 
                new RestPassThroughRequestHandler(
                    userSession, 
                    restEndpoint, 
                    RestPassThroughRequestHandler.RESTAction.GET,
                    null,
                    clientHandler),AuditHelper));
        }

        public void RestGetRequest(String restEndpoint, IUserSession userSession, AsyncResultHandlerEx clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext,
                new RestPassThroughRequestHandler(
                    userSession, 
                    restEndpoint, 
                    RestPassThroughRequestHandler.RESTAction.GET,
                    null,
                    clientHandler),AuditHelper));
        }
        
        /// <summary>
        /// postparams goes to the handler exactly as the caller passed it.
        /// </summary>
        public void RestPostRequest(String restEndpoint, IUserSession userSession, Dictionary<String, object> postparams, AsyncResultHandler clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext, 
                new RestPassThroughRequestHandler(
                    userSession, 
                    restEndpoint, 
                    RestPassThroughRequestHandler.RESTAction.POST,
                    postparams,
                    clientHandler),AuditHelper));
        }

        public void RestPostRequest(String restEndpoint, IUserSession userSession, Dictionary<String, object> postparams, AsyncResultHandlerEx clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext,
                new RestPassThroughRequestHandler(
                    userSession, 
                    restEndpoint, 
                    RestPassThroughRequestHandler.RESTAction.POST,
                    postparams,
                    clientHandler),AuditHelper));
        }
        
        public void RestPutRequest(String restEndpoint, IUserSession userSession, String requestBody, AsyncResultHandler clientHandler)
        {
            // The PUT body travels as one parameter: the body text becomes the only value of a
            // dictionary, under the key putpayload.
            var putparams = new Dictionary<string, object>() {
                            { "putpayload", requestBody }
            };
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext, 
                new RestPassThroughRequestHandler(
                    userSession, 
                    restEndpoint, 
                    RestPassThroughRequestHandler.RESTAction.PUT,
                    putparams,
                    clientHandler),AuditHelper));
        }

        public void RestPutRequest(String restEndpoint, IUserSession userSession, String requestBody, AsyncResultHandlerEx clientHandler)
        {
            var putparams = new Dictionary<string, object>() {
                { "putpayload", requestBody }
            };
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext,
                new RestPassThroughRequestHandler(
                    userSession,
                    restEndpoint,
                    RestPassThroughRequestHandler.RESTAction.PUT,
                    putparams,
                    clientHandler),AuditHelper));
        }
        
        /// <summary>
        /// DELETE, like GET, gives the handler null parameters.
        /// </summary>
        public void RestDeleteRequest(String restEndpoint, IUserSession userSession, AsyncResultHandler clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(
                ClientContext, 
                new RestPassThroughRequestHandler(
                    userSession, 
                    restEndpoint, 
                    RestPassThroughRequestHandler.RESTAction.DELETE,
                    null,
                    clientHandler),AuditHelper));
        }

        public void RestDeleteRequest(String restEndpoint, IUserSession userSession, AsyncResultHandlerEx clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, 
                                              new RestPassThroughRequestHandler(userSession, 
                                                                                   restEndpoint, 
                                                                                   RestPassThroughRequestHandler.RESTAction.DELETE,
                                                                                   null,
                                                                                   clientHandler),AuditHelper));
        }
    }
}
