/*
 * Sends the upgrade-with-login call as a password login: the constructor passes the upgrade method
 * name, the credentials and no login options to the base login handler, then sets the required
 * context.
 */
using System;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Upgrade user account request handler.
    /// </summary>
    internal class UpgradeRalteroUserAccount : AccountLoginRequestHandler
    {
        private const string RalteroUpgradeUserMethod = "accountUpgradeWithLogin";


        public UpgradeRalteroUserAccount(IUserSession userSession, string username, string password, AsyncResultHandler clientHandler) 
            : base(userSession, RalteroUpgradeUserMethod, username, password, LoginOptions.None, clientHandler)
        {
            RequiredContext = ProxyContextType.RALTERO | ProxyContextType.Gartania;
        }

        public override string AuditDescription
        {
            get
            {
                // The audit text formats only the username, so the password does not appear in it.
                return String.Format("Upgrade RALTERO User={0}", Username);
            }
        }
    }
}
