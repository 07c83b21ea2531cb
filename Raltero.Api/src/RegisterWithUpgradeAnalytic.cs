/*
 * Two login analytics for account registration, both using the Register event type; the second
 * also marks the event as an upgrade and records a guest user name.
 */
namespace Raltero.Api
{
    using Raltero.Utils;
    public class RegisterUserAnalytic : LoginUserAnalytic
    {
        public RegisterUserAnalytic(
            string username,
            string email,
            LoginProviderType loginType)
            : base(LoginEventTypes.Register, username, email, loginType)
        {
        }
    }

    public class RegisterWithUpgradeAnalytic : LoginUserAnalytic
    {
        public RegisterWithUpgradeAnalytic(
            string username, 
            string email,
            string guestUserName,
            LoginProviderType loginType)
            : base(LoginEventTypes.Register, username, email, loginType)
        {
            // Set after the base constructor has run, so these values are added to the event that
            // the base already filled.
            IsUpgrade = true;
            GuestUserName = guestUserName;
        }
    }    
}
