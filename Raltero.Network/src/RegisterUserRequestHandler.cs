/*
 * Registers a new account through the "accountRegister" proxy method and returns the new
 * IUserSession built from the reply. It sends the email, the certificate-encrypted password, the
 * username, a fixed registration key and a terms flag. The protected constructor takes the method
 * name, so derived handlers can reuse the same parameters with another method and an existing
 * session.
 */
using System;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    internal class RegisterUserRequestHandler : ProxyRequestHandler
    {
        public RegisterUserRequestHandler(String username, String password, String email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
            : this(null, RalteroRegisterMethod, username, password, email, context, externalUserData, clientHandler)
        {
        }

        protected RegisterUserRequestHandler(IUserSession userSession, String method, String username, String password, String email, ProxyContextType context,
                                                IExternalUserData externalUserData, AsyncResultHandler clientHandler)
            : base(userSession, method, clientHandler)
        {
            // RequiredContext is set here, so without a session this context is sent instead of
            // the Authenticated default.
            this.RequiredContext = context;
            // Assigned before the AddParameter calls, so the values added below replace any email,
            // password or username entries from the external data.
            this.ExternalUserData = externalUserData;
            this.AddParameter(EmailKey, email);
            // Only the encrypted form is stored, and CreateUserSession later copies this stored
            // value into the session's Password.
            this.AddParameter(PasswordKey, CryptoUtility.EncryptWithCertificate(password));
            this.AddParameter(UsernameKey, username);
            this.AddParameter("reg_key", "ws_casino_iphone");

            this.AddParameter(TermsKey, "1");
        }

        protected String Username
        {
            get { return this.GetParameter(UsernameKey, (String)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(this.CreateUserSession(pcr));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            // CreateUserSession builds a UserSession, so the concrete type requested here matches.
            return String.Format("Registered User={0}", result.GetResult<UserSession>().Username);
        }

        /// <summary>
        /// Registration is audited at UserAction severity instead of the base Info.
        /// </summary>
        public override AuditSeverity AuditSeverity
        {
            get
            {
                return AuditSeverity.UserAction;
            }
        }

        public override string AuditDescription
        {
            get { return String.Format("Register a new RALTERO User Account: user={0}", this.Username); }
        }

        private const String RalteroRegisterMethod = "accountRegister";
        private const String UsernameKey = "username";
        private const String PasswordKey = "password";
        private const String EmailKey = "email";
        private const String TermsKey = "tc";
    }
}
