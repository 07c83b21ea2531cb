/*
 * Implements the core application surface over the application's active user. Balance reads and
 * changes go to RalteroApplication.Instance.ActiveUser, and each change is followed by
 * TokenBalanceChanged carrying the user's new balance. Help and game activation notifications are
 * forwarded as events through EventHelpers.FireEvent. A balance call made while no user is signed
 * in throws InvalidOperationException from ActiveUser.
 */
namespace Raltero.Api
{
    using System;
    using Raltero.Utils;
    using Raltero.Utils.Events;

    /// <summary>
    /// The core services the application forwards: the debug flag, the active user's tokens and
    /// the game and help events.
    /// </summary>
    public class CoreApplication : ICoreApplication
    {
        public CoreApplication(bool isDebug)
        {
            IsDebug = isDebug;
        }

        public bool IsDebug { get; private set; }

        public event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged;

        public event EventHandler<EventArgs> ShowHelpScreen;

        public event EventHandler<ValueChangedEventArgs<string>> GameActivating;

        public event EventHandler<ValueChangedEventArgs<string>> GameDeactivating;

        /// <summary>
        /// Requires an active user; there is none before a user signs in.
        /// </summary>
        public long GetTokenBalance()
        {
            return ActiveUser.TokenBalance;
        }

        public void AdjustForWager(long amount)
        {
            // A wager is a negative adjustment: with a balance of 200, AdjustForWager(50) leaves
            // 150 and raises TokenBalanceChanged with 150.
            AdjustTokenBalance(-amount);
        }

        public void AdjustForWinnings(long amount)
        {
            AdjustTokenBalance(amount);
        }

        public void AdjustForWinnings(long amount, string gameId)
        {
            AdjustForWinnings(amount);
        }

        /// <summary>
        /// A wager above the balance opens the buy-tokens dialogue and is refused.
        /// </summary>
        public bool UserCanWager(long amount)
        {
            // An equal amount is allowed. With a balance of 500, an amount of 500 returns true,
            // while 600 shows the purchase dialogue for 600 and returns false.
            if (amount <= GetTokenBalance())
            {
                return true;
            }
            RalteroApplication.Instance.ShowPurchaseTokenBundle(amount, "LowBalance");
            return false;
        }

        public void OnTokenBalanceChanged(long balance)
        {
            EventHelpers.FireEvent(TokenBalanceChanged, this, new ValueChangedEventArgs<long>(balance));
        }

        public void OnShowHelpScreen()
        {
            EventHelpers.FireEvent(ShowHelpScreen, this, EventArgs.Empty);
        }

        internal void OnGameActivating(string gameId, bool isActivating)
        {
            // One method serves both notifications; isActivating picks which event fires with the
            // game id.
            EventHelpers.FireEvent(isActivating ? GameActivating : GameDeactivating, this, new ValueChangedEventArgs<string>(gameId));
        }

        private static IUser ActiveUser
        {
            get
            {
                IUser user = RalteroApplication.Instance.ActiveUser;
                if (user == null)
                {
                    throw new InvalidOperationException("No user is signed in");
                }
                return user;
            }
        }

        private void AdjustTokenBalance(long amount)
        {
            IUser user = ActiveUser;
            user.AdjustTokenBalance(amount);
            // The event carries the balance read back from the user after the change, not the
            // amount added.
            OnTokenBalanceChanged(user.TokenBalance);
        }
    }
}
