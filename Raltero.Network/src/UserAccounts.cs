using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// User account describes a user's account info in a contextual environment.
    /// </summary>
    [Serializable]
    public class UserAccount
    {
        /// <summary>
        /// The oodles balance is nullable because some contexts report no such balance.
        /// </summary>
        public UserAccount(string userName, long balance, long? oodles, string userContext)
        {
            UserName = userName;
            UserContext = userContext;
            OodlesBalance = oodles;
            TokenBalance = balance;
        }

        public string UserContext { get; private set; }
        /// <summary>
        /// The name is stored for construction only; it is private and read nowhere in this class.
        /// </summary>
        private string UserName { set; get; }
        public long? OodlesBalance { get; private set; }
        public long TokenBalance { get; private set; }
    }

    /// <summary>
    /// User accounts collects the UserAccount information for a given user
    /// a user may be in multiple contexts. All contexts that have an account
    /// are listed in the user accounts.
    /// </summary>
    [Serializable]
    public class UserAccounts : IEnumerable<UserAccount>
    {
        private const string UserNameKey = "username";
        private const string OodlesBalanceKey = "oodles_balance";
        private const string BalanceKey = "balance";
        private const string UserContextKey = "userContext";

        public UserAccounts(Dictionary<string, object> result)
        {
            Validation.CheckNotNull(result, "result");
            CreateFromResponse(result);
        }

        /// <summary>
        /// Gets the Raltero User Account if available.
        /// </summary>
        /// <value>The raltero user.</value>
        public UserAccount RalteroUser
        {
            get { return GetUserAccount(ProxyContextType.RALTERO); }
        }

        /// <summary>
        /// Gets the Gartania User Account if available.
        /// </summary>
        /// <value>The gartania user.</value>
        public UserAccount GartaniaUser
        {
            get { return GetUserAccount(ProxyContextType.Gartania); }
        }

        /// <summary>
        /// Gets the user account of the passed in context if available.
        /// If the context does not exist null is returned.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        public UserAccount GetUserAccount( string context)
        {
            Validation.CheckNotNull(context, "context");

            UserAccount account;
            UserAccountLookup.TryGetValue(context, out account);
            return account;
        }

        /// <summary>
        /// Gets the user account of the passed in proxy context type if available.
        /// If the context does not exist null is returned.
        /// </summary>
        /// <param name="contextType">The context type.</param>
        public UserAccount GetUserAccount(ProxyContextType contextType)
        {
            // The enum name is used as the context key, relying on case-insensitive lookup to
            // match the server's spelling.
            return GetUserAccount(contextType.ToString());
        }

        /// <summary>
        /// Return an enumerator of user accounts.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<UserAccount> GetEnumerator()
        {
            return UserAccountLookup.Values.GetEnumerator();
        }

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return UserAccountLookup.Values.GetEnumerator();
        }

        #endregion

        #region Accessors

        private Dictionary<string, UserAccount> userAccountLookup;

        private Dictionary<string, UserAccount> UserAccountLookup
        {
            get
            {
                // Lazily created; context lookups ignore case, so "RALTERO" and "raltero" find
                // the same account.
                return userAccountLookup ?? (userAccountLookup = new Dictionary<string, UserAccount>(StringComparer.InvariantCultureIgnoreCase));
            }
        }
        #endregion

        #region creation

        private void CreateFromResponse(Dictionary<string, object> result)
        {
            Validation.CheckNotNull(result, "result");

            // A missing "accounts" key throws; a value that is not enumerable leaves null and the
            // loop throws NullReferenceException.
            var accounts = result["accounts"] as System.Collections.IEnumerable;

            UserAccount item;

            foreach (Dictionary<string, object> account in accounts)
            {
                var name = account[UserNameKey] as string;
                // Convert.ToInt64 accepts any numeric JSON type for the token balance.
                var balance = Convert.ToInt64(account[BalanceKey]);
                // The direct unboxing cast only works when the value is boxed as a long; an int or
                // double throws InvalidCastException.
                var oodles = account.ContainsKey(OodlesBalanceKey) ? (long?) account[OodlesBalanceKey] : null;
                item = new UserAccount(name, balance, oodles, account[UserContextKey] as string);
                // Two accounts with the same context, ignoring case, make Add throw
                // ArgumentException.
                UserAccountLookup.Add(item.UserContext, item);
            }
        }

        #endregion
    }
}
