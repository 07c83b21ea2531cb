/*
 * Defines the request handlers for proxy login: a username-and-password login, a variant for also
 * linking an external account, and a login by external provider data alone. Each adds its inputs
 * to the request and builds an IUserSession from the proxy's reply through CreateUserSession. It
 * wraps that session as the call result and writes an audit line naming the signed-in user.
 */
using System;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// A flags enum whose only value is None, 0.
    /// </summary>
    [Flags]
    public enum LoginOptions
    {
        None = 0
    }

    /// <summary>
    /// Signs in with a username and password; the reply's session is the result.
    /// </summary>
    internal abstract class AccountLoginRequestHandler : ProxyRequestHandler
    {
        protected AccountLoginRequestHandler(IUserSession userSession, string method, string username, string password,
                                             LoginOptions options, AsyncResultHandler clientHandler)
            : base(userSession, method, clientHandler)
        {
            this.AddParameter(UsernameKey, username);
            // The password goes into the request only after CryptoUtility.EncryptWithCertificate;
            // the username goes in as given.
            this.AddParameter(PasswordKey, CryptoUtility.EncryptWithCertificate(password));
        }

        protected string Username
        {
            // Read back from the request parameters, passing null as the default.
            get { return this.GetParameter(UsernameKey, (string)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(this.CreateUserSession(pcr));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            // Expects the result to hold an IUserSession, as CreateResultHelper above builds it.
            return String.Format("Logged in User={0}", result.GetResult<IUserSession>().Username);
        }

        private const string UsernameKey = "username";
        private const string PasswordKey = "password";
    }

    /// <summary>
    /// A login that also links the external account its subclass sets.
    /// </summary>
    internal abstract class AccountLoginExternalLinkRequestHandler : AccountLoginRequestHandler
    {
        /// <summary>
        /// Passes every argument straight to the password login and adds no parameters of its own.
        /// </summary>
        protected AccountLoginExternalLinkRequestHandler(IUserSession userSession, string method, string username, string password,
                                                         LoginOptions options, AsyncResultHandler clientHandler)
            : base(userSession, method, username, password, options, clientHandler)
        {
        }
    }

    /// <summary>
    /// Signs in with an external provider's user data alone.
    /// </summary>
    internal abstract class AccountLoginExternalRequestHandler : ProxyRequestHandler
    {
        protected AccountLoginExternalRequestHandler(IUserSession userSession, string method, IExternalUserData externalUserData,
                                                     ProxyContextType context, AsyncResultHandler clientHandler)
            : base(userSession, method, clientHandler)
        {
            // The external data is checked, while context is stored as given;
            // CreateResultAuditDescription later reads ExternalUserData.Provider.
            Validation.CheckNotNull(externalUserData, "externalUserData");
            this.RequiredContext = context;
            this.ExternalUserData = externalUserData;
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(this.CreateUserSession(pcr));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return String.Format("Logged in User={0} with {1}", result.GetResult<IUserSession>().Username, ExternalUserData.Provider);
        }
    }
}
