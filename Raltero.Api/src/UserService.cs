namespace Raltero.Api
{
    using Raltero.Utils;

    /// <summary>
    /// Keeps the signed-in user: the session of the last register or upgrade, and its tokens.
    /// </summary>
    public class UserService : IUserService
    {
        public IUser ActiveUser { get; private set; }

        /// <summary>
        /// Makes the session's user the active one, with the balance the server gave.
        /// </summary>
        public void SignIn(IUserSession userSession)
        {
            Validation.CheckNotNull(userSession, "userSession");
            ActiveUser = new User(userSession);
            OnTokenBalanceChanged();
        }

        /// <summary>
        /// Sets the active user's balance to the one a verified receipt carries.
        /// </summary>
        public void SetTokenBalance(long balance)
        {
            ((User)ActiveUser).TokenBalance = balance;
            OnTokenBalanceChanged();
        }

        private void OnTokenBalanceChanged()
        {
            CoreApplication core = RalteroApplication.Instance.GetService<ICoreApplication>() as CoreApplication;
            if (core != null)
            {
                core.OnTokenBalanceChanged(ActiveUser.TokenBalance);
            }
        }

        private class User : IUser
        {
            public User(IUserSession userSession)
            {
                UserSession = userSession;
                TokenBalance = userSession.TokenBalance;
            }

            public IUserSession UserSession { get; private set; }

            public long TokenBalance { get; set; }

            public void AdjustTokenBalance(long amount)
            {
                TokenBalance += amount;
            }
        }
    }
}
