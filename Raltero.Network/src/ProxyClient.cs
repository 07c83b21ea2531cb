/*
 * Sends each proxy report, registration, account upgrade, purchase and cloud-sync call as a
 * request handler through Send, which runs Post on a thread-pool task. Post gets the form fields
 * from ProxyClientHelpers and adds the ClientContext signature. It then posts the URL-encoded form
 * to ProxyServerUrl and turns the reply, or any exception, into the handler's AsyncCallResult,
 * auditing each step. The result goes back through RalteroApplication's dispatcher, where an
 * optional success hook such as SignIn or the token-balance update runs before the client's own
 * handler. Each call gets its own task, and nothing here orders them, so results can arrive in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    /// <summary>
    /// The game's proxy server. Each call runs its request handler: the signed request is posted
    /// as a form to ProxyServerUrl on a worker, and the handler's result reaches the client on
    /// the game loop.
    /// </summary>
    public class ProxyClient : IProxyClient
    {
        /// <summary>
        /// Audit verbs for the text that was signed, the raw reply body, and an exception thrown
        /// while building or posting the request.
        /// </summary>
        public const string RawRequestVerb = "RawRequest";
        public const string RawResponseVerb = "RawResponse";
        public const string ClientErrorVerb = "ClientError";

        /// <summary>
        /// Static, so every ProxyClient and every call shares one HttpClient, and PostAsync runs on
        /// it from several worker tasks at once.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly AuditHelper auditHelper;

        public ProxyClient(ClientContext clientContext, UserService userService)
        {
            ClientContext = Validation.CheckNotNull(clientContext, "clientContext");
            UserService = Validation.CheckNotNull(userService, "userService");
            auditHelper = new AuditHelper(this);
        }

        private ClientContext ClientContext { get; set; }

        private UserService UserService { get; set; }

        #region IProxyClient

        public void ReportInstall(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
        {
            Send(new ReportInstallRequestHandler(appVersion, extraData, clientHandler));
        }

        public void ReportLaunch(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
        {
            Send(new ReportLaunchRequestHandler(appVersion, extraData, clientHandler));
        }

        public void ReportResume(IUserSession userSession, string reason, AsyncResultHandler clientHandler)
        {
            Send(new ReportResumeRequestHandler(userSession, reason, clientHandler));
        }

        public void ReportPurchase(IUserSession userSession, string productId, float price, string currencyCode, string transactionId, string origin, string fullEventName, RalteroProductType productType, AsyncResultHandler clientHandler)
        {
            Send(new ReportPurchaseRequestHandler(userSession, productId, price, currencyCode, transactionId, origin, fullEventName, productType, clientHandler));
        }

        public void ReportRegistration(IUserSession userSession, string registrationKey, AsyncResultHandler clientHandler)
        {
            Send(new ReportRegistrationRequestHandler(userSession, registrationKey, clientHandler));
        }

        public void ReportError(IUserSession userSession, string message, Exception exception, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
        {
            Send(new ReportErrorRequestHandler(userSession, message, exception, extraData, clientHandler));
        }

        public void ReportEvent(IUserSession userSession, string category, string action, string campaignIdentifier, string label, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
        {
            Send(new ReportEventRequestHandler(userSession, category, action, campaignIdentifier, label, extraData, clientHandler));
        }

        public void ReportAnalytic(IUserSession userSession, IEnumerable<KeyValuePair<string, object>> analyticData, AsyncResultHandler clientHandler)
        {
            Send(new ReportAnalyticRequestHandler(userSession, analyticData, clientHandler));
        }

        public void RegisterUser(string username, string password, string email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            // Passing SignIn as the success hook makes the returned session the UserService's
            // signed-in session before the client's handler sees the result. The four upgrade
            // calls below do the same.
            Send(new RegisterUserRequestHandler(username, password, email, context, externalUserData, clientHandler), SignIn);
        }

        public void UpgradeWithRegister(IUserSession userSession, string username, string password, string oldPassword, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            Send(new UpgradeRegisterUserRequestHandler(userSession, username, password, oldPassword, email, externalUserData, clientHandler), SignIn);
        }

        public void UpgradeWithLogin(IUserSession userSession, string username, string password, AsyncResultHandler clientHandler)
        {
            Send(new UpgradeRalteroUserAccount(userSession, username, password, clientHandler), SignIn);
        }

        public void UpgradeWithLoginLinkProvider(IUserSession userSession, string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            Send(new UpgradeRalteroUserAccountLinkProvider(userSession, username, password, externalUserData, clientHandler), SignIn);
        }

        public void UpgradeWithProvider(IUserSession userSession, string provider, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            Send(new UpgradeWithProviderLoginRequestHandler(userSession, provider, externalUserData, clientHandler), SignIn);
        }

        public void PurchaseTokens(IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, AsyncResultHandler clientHandler)
        {
            // The hook reads the verified receipt's token balance into UserService. It runs only
            // when the result has a value, so a failed purchase leaves the balance as it was.
            Send(new PurchaseTokensRequestHandler(userSession, paymentContext, purchase, inAppBillingVersion, gameKeyword, clientHandler),
                 result => UserService.SetTokenBalance(result.GetResult<IVerifiedReceipt>().TokenBalance));
        }

        public void SyncCloudData(IUserSession userSession, string key, string jsonPayload, CloudSyncAction action, AsyncResultHandler clientHandler)
        {
            Send(new SyncCloudDataRequestHandler(userSession, key, jsonPayload, action, clientHandler));
        }

        #endregion

        /// <summary>
        /// Expects the handler's result to be an IUserSession. It is only used as a success hook,
        /// so it never sees a failed result.
        /// </summary>
        private void SignIn(AsyncCallResult result)
        {
            UserService.SignIn(result.GetResult<IUserSession>());
        }

        /// <summary>
        /// Posts the handler's request; onSuccess runs on the game loop before the client's
        /// handler, and only for a result.
        /// </summary>
        private void Send(ProxyRequestHandler requestHandler, AsyncResultHandler onSuccess = null)
        {
            // Building, signing and posting all happen on a thread-pool task, so the public
            // methods return before the request is sent.
            Task.Run(async () =>
            {
                AsyncCallResult result = await Post(requestHandler);
                // When neither callback is set, nothing is dispatched, but the request is still
                // sent and audited.
                if (onSuccess != null || requestHandler.ClientHandler != null)
                {
                    // The callbacks run on the game loop with the result, and the request handler
                    // is passed as the user data argument.
                    RalteroApplication.Instance.DispatchAsyncResult((callResult, userData) =>
                    {
                        // The hook runs first so that state it sets, such as the signed-in
                        // session, is in place when the client's handler reads it.
                        if (onSuccess != null && callResult.HasResult) { onSuccess(callResult); }
                        if (requestHandler.ClientHandler != null) { requestHandler.ClientHandler(callResult, userData); }
                    }, result, requestHandler);
                }
            });
        }

        private async Task<AsyncCallResult> Post(ProxyRequestHandler requestHandler)
        {
            ProxyClientResponse response;
            try
            {
                // Building the fields is inside the try, so an exception there, such as a missing
                // raltero request, ends in the catch like a network error.
                var formParams = ProxyClientHelpers.CreateFormParams(ClientContext, requestHandler);
                string signedText;
                // The signature is computed before the "signature" field exists, so it covers only
                // the game and raltero requests. signedText leaves out the secret key, session id
                // and timestamp, which is why it can go to the debug audit.
                formParams.Add("signature", ClientContext.CreateSignature(formParams, requestHandler.SessionId, out signedText));
                auditHelper.AuditDebug(requestHandler.AuditAction, RawRequestVerb, signedText);

                // Every key and value is percent-encoded, dictionaries as JSON, and the body is
                // sent as UTF-8 form data.
                var content = new StringContent(ProxyClientHelpers.CreateFormBody(formParams).ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage httpResponse = await httpClient.PostAsync(ClientContext.ProxyServerUrl, content);
                // The body is read whatever the HTTP status code, and ProxyClientResponse parses
                // it.
                string reply = await httpResponse.Content.ReadAsStringAsync();
                auditHelper.AuditDebug(requestHandler.AuditAction, RawResponseVerb, reply);
                response = new ProxyClientResponse(reply);
            }
            catch (Exception ex)
            {
                auditHelper.Audit(requestHandler.AuditAction, ClientErrorVerb, ex);
                // Any failure while building, signing, posting or reading becomes a RequestFailed
                // ProxyClientException named after the handler type, for example "Proxy Request
                // Error: ReportLaunchRequestHandler".
                response = new ProxyClientResponse(new ProxyClientException("Proxy Request Error: " + requestHandler.GetType().Name, ex));
            }

            string auditDescription;
            // The handler turns the response, good or bad, into the caller's result and an audit
            // text. A result without a value is audited at Error severity with its exception,
            // whatever severity the handler sets.
            AsyncCallResult result = requestHandler.CreateResult(response, out auditDescription);
            if (result.HasResult)
            {
                auditHelper.Audit(requestHandler.AuditSeverity, requestHandler.AuditAction, AnalyticEventVerb.Success, auditDescription);
            }
            else
            {
                auditHelper.Audit(AuditSeverity.Error, requestHandler.AuditAction, AnalyticEventVerb.Failed, result.Exception);
            }
            return result;
        }
    }
}
