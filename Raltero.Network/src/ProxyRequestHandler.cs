/*
 * Base class for one proxy call. A subclass names the server method, fills a lazily created
 * parameter map in its constructor, and supplies how to turn a successful "result" into an
 * AsyncCallResult plus an audit line. GetProxyRequest hands the method, context and parameters to
 * the ClientContext to build the request. CreateResult later turns the ProxyClientResponse into an
 * AsyncCallResult, routing errors through GetErrorResult or CreateErrorResult. A stored key is
 * replaced only by AddParameter or by a merge with overwriting on, so the order of calls in a
 * constructor decides which value is sent.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using System.Collections;
using Raltero.Utils.Json;

using Raltero.Network;

namespace Raltero.Network
{
    public abstract class ProxyRequestHandler
    {
        public ProxyRequestHandler(string method, AsyncResultHandler clientHandler)
            : this(null, method, clientHandler)
        {
        }

        /// <summary>
        /// The simpler handler is wrapped in an AsyncResultHandlerEx that drops the user data
        /// argument; a null handler stays null.
        /// </summary>
        public ProxyRequestHandler(IUserSession userSession, string method, AsyncResultHandler clientHandler)
            : this(userSession, method, clientHandler == null ? null : (AsyncResultHandlerEx)((result, userData) => clientHandler(result)))
        {
        }

        public ProxyRequestHandler(IUserSession userSession, string method, AsyncResultHandlerEx clientHandler = null)
        {
            Validation.CheckString(method, "method");
            this.Method = method;
            this.ClientHandler = clientHandler;
            this.UserSession = userSession;
        }

        protected string Method { get; private set; }

        /// <summary>
        /// If left null, it is sent as null when there is a session, and defaults to Authenticated
        /// when there is none (see GetProxyRequest).
        /// </summary>
        protected ProxyContextType? RequiredContext { get; set; }
        public AsyncResultHandlerEx ClientHandler { get; private set; }

        public IUserSession UserSession { get; private set; }

        public string SessionId
        {
            get
            {
                return this.UserSession == null ? null : this.UserSession.SessionId;
            }
        }

        public virtual AuditSeverity AuditSeverity
        {
            get
            {
                return AuditSeverity.Info;
            }
        }

        public virtual string AuditAction
        {
            get
            {
                return Method;
            }
        }

        public virtual Dictionary<string, object> GetGameRequest()
        {
            return null;
        }

        public abstract string AuditDescription { get; }

        /// <summary>
        /// Setting a non-null value merges its entries into the parameters without overwriting keys
        /// already present. Parameters added after the assignment with AddParameter replace its
        /// entries.
        /// </summary>
        protected IExternalUserData ExternalUserData
        {
            get
            {
                return this.externalUserData;
            }

            set
            {
                this.externalUserData = value;
                if (value != null)
                {
                    this.AddParameters(value, false);
                }
            }
        }

        /// <summary>
        /// With no provider from the external data, a Guest context gives Anonymous and every other
        /// context gives Raltero. Facebook under a Residual context becomes FacebookResidual.
        /// </summary>
        protected virtual LoginProviderType GetProviderType(ProxyContextType userContext)
        {
            // An external provider other than Facebook is returned unchanged, whatever the
            // context.
            LoginProviderType? result = (this.ExternalUserData != null) ? this.ExternalUserData.Provider : default(LoginProviderType?);
            if (result == null)
            {
                result = userContext == ProxyContextType.Guest ? LoginProviderType.Anonymous : LoginProviderType.Raltero;
            }
            else if(result == LoginProviderType.Facebook && userContext == ProxyContextType.Residual)
            {
                result = LoginProviderType.FacebookResidual;
            }

            return result.Value;
        }

        /// <summary>
        /// Created on first write, so a handler that adds nothing passes a null parameter map from
        /// GetProxyRequest.
        /// </summary>
        private Dictionary<string, object> UserContextParams
        {
            get
            {
                if (this.userContextParams == null)
                {
                    this.userContextParams = new Dictionary<string, object>();
                }

                return this.userContextParams;
            }
        }

        protected void AddParameter(string key, object value)
        {
            Validation.CheckString(key, "key");
            // Assigns through the indexer, so a repeated key replaces the earlier value instead of
            // throwing.
            this.UserContextParams[key] = value;
        }

        protected void AddParameters(IEnumerable<KeyValuePair<string, object>> dataSet, bool overwriteParameters)
        {
            if (dataSet == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> item in dataSet)
            {
                // With overwriting off, the first value for a key wins. For example, after
                // AddParameter("a", 1), merging {"a":2,"b":3} keeps a=1 and adds b=3.
                if (!this.UserContextParams.ContainsKey(item.Key) || overwriteParameters)
                {
                    this.UserContextParams[item.Key] = item.Value;
                }
            }
        }

        protected void AddParameters(IEnumerable<KeyValuePair<string, object>> dataSet)
        {
            this.AddParameters(dataSet, false);
        }

        protected void AddParameters(IJsonSerialization jsonData)
        {
            this.AddParameters(jsonData, false);
        }

        protected void AddParameters(IJsonSerialization jsonData, bool overwriteParameters)
        {
            // The serialized form is cast to a dictionary, so a serialization to any other type
            // throws InvalidCastException here.
            this.AddParameters((Dictionary<string, object>)jsonData.Serialize(), overwriteParameters);
        }

        protected T GetParameter<T>(string key, T defaultValue)
        {
            object value;
            // Reads the field instead of UserContextParams, so a lookup never creates the map. The
            // default is used only when the key is absent. A key stored with null returns null,
            // and a stored value of another type throws InvalidCastException on the cast.
            if (this.userContextParams == null ||
                !this.userContextParams.TryGetValue(key, out value))
            {
                return defaultValue;
            }

            return (T)value;
        }

        public virtual Dictionary<string, object> GetProxyRequest(ClientContext clientContext)
        {
            // With a session, the request carries it and RequiredContext as given. Without one,
            // RequiredContext falls back to Authenticated.
            if (this.UserSession != null)
            {
                return clientContext.CreateProxyRequest(this.UserSession,
                                                        ProxyClientHelpers.MapProxyContextType(this.RequiredContext),
                                                        this.Method,
                                                        this.userContextParams);
            }
            else
            {
                return clientContext.CreateProxyRequest(this.Method,
                                                        ProxyClientHelpers.MapProxyContextType(this.RequiredContext ?? ProxyContextType.Authenticated),
                                                        this.userContextParams);
            }
        }

        public virtual AsyncCallResult CreateResult(ProxyClientResponse pcr, out string auditDescription)
        {
            // auditDescription stays null on every error path; only a result built by
            // CreateResultHelper gets one.
            auditDescription = null;
            try
            {
                if (pcr.HasResult)
                {
                    // The inner catch covers both CreateResultHelper and the audit text, so a
                    // missing field or failed cast in a subclass becomes an InvalidResponse that
                    // names this Method.
                    try
                    {
                        AsyncCallResult result = CreateResultHelper(pcr);
                        auditDescription = this.CreateResultAuditDescription(result);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        return new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse, "Unable to create result from response for " + Method, ex));
                    }
                }

                // Reached when there is no result object, whether the response failed or succeeded
                // without one.
                return this.GetErrorResult(pcr);
            }
            catch (Exception ex)
            {
                // The outer catch handles exceptions outside the result-building block, such as a
                // null pcr.
                return CreateErrorResult(ex);
            }
        }

        protected AsyncCallResult GetErrorResult(ProxyClientResponse pcr)
        {
            if (!pcr.Succeeded)
            {
                return new AsyncCallResult(pcr.Error);
            }

            // A response with no error and no result object, such as {} or {"result":5}, ends
            // here.
            return new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse, "Expecting result or error"));
        }

        protected AsyncCallResult CreateErrorResult(Exception ex)
        {
            // A ProxyClientException, including SocialLinkNotFoundException, passes through
            // unchanged. Any other exception is wrapped as InternalError with its message.
            ProxyClientException pcex = ex as ProxyClientException;
            if (pcex == null)
            {
                pcex = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InternalError, "Unexpected internal error: " + ex.Message, ex);
            }

            return new AsyncCallResult(pcex);
        }

        protected IUserSession CreateUserSession(ProxyClientResponse pcr)
        {
            // The session is built from the whole response object, not just "result".
            IUserSession resultSession = new UserSession(pcr.Response);

            // The provider depends on the context the new session reports, so the session must
            // exist before this call.
            resultSession.LoginProvider = this.GetProviderType(resultSession.UserProxyContext);
            resultSession.LoginMethod = this.Method;
            resultSession.ExternalUserData = this.ExternalUserData;
            // Takes whatever is stored under "password"; for RegisterUserRequestHandler that is
            // the encrypted value it added.
            resultSession.Password = this.GetParameter<string>("password", null);

            resultSession.LastRequestTime = DateTime.UtcNow;

            return resultSession;
        }

        protected abstract AsyncCallResult CreateResultHelper(ProxyClientResponse pcr);

        protected abstract string CreateResultAuditDescription(AsyncCallResult result);

        private IExternalUserData externalUserData;
        private Dictionary<string, object> userContextParams;
    }
}
