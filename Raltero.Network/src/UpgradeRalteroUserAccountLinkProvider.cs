/*
 * Sends the same upgrade-with-login call together with linked external user data: the constructor
 * passes the method name, the credentials and no login options to the base handler, then attaches
 * the external data and sets the required context.
 */
using System;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Upgrade user account request handler with linked external user data.
    /// </summary>
    internal class UpgradeRalteroUserAccountLinkProvider : AccountLoginExternalLinkRequestHandler
    {
        private const string RalteroUpgradeUserMethod = "accountUpgradeWithLogin";


        public UpgradeRalteroUserAccountLinkProvider(IUserSession userSession, string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler) 
            : base(userSession, RalteroUpgradeUserMethod, username, password, LoginOptions.None, clientHandler)
        {
            // The external data is assigned in the constructor body because it is not one of the
            // arguments passed to the base constructor.
            ExternalUserData = externalUserData;
            RequiredContext = ProxyContextType.RALTERO | ProxyContextType.Gartania;
        }

        public override string AuditDescription
        {
            get
            {
                return String.Format("Upgrade RALTERO User={0}", Username);
            }
        }
    }
}
