/*
 * Defines analytic event types for application launch, install, pause and resume, game play time
 * and login. Each property keeps its value in the event's own data under a fixed string key. It
 * writes through the base indexer and reads back with GetData rather than using separate fields.
 * Setters are private or protected, so values are set at construction or by subclasses.
 */
namespace Raltero.Api
{
    using System;
    using Raltero.Utils;
    using Raltero.Utils.Audit;

    /// <summary>
    /// Names a view of the application in view analytics.
    /// </summary>
    public class ViewEventId : NamedAuditItem
    {
        /// <summary>
        /// The view id becomes the item's name through NamedAuditItem.
        /// </summary>
        public ViewEventId(string viewId) : base(viewId)
        {
        }
    }

    /// <summary>
    /// An application event that carries the running version: launch, install and upgrade.
    /// </summary>
    public class LaunchTypeAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Every launch-type event is of the Application class with verb Complete; only the event
        /// type and version vary between subclasses.
        /// </summary>
        public LaunchTypeAnalytic(AnalyticEventType eventType, Version appVersion)
            : base(AnalyticEventClass.Application, eventType, AnalyticEventVerb.Complete)
        {
            Validation.CheckNotNull(appVersion, "appVersion");
            AppVersion = appVersion;
        }

        public Version AppVersion
        {
            get { return GetData<Version>(AppVersionKey); }
            private set { this[AppVersionKey] = value; }
        }

        private const string AppVersionKey = "appVersion";
    }

    public class LaunchAnalytic : LaunchTypeAnalytic
    {
        public LaunchAnalytic(Version appVersion) : base(ApplicationEventTypes.Launch, appVersion)
        {
        }
    }

    public class InstallAnalytic : LaunchTypeAnalytic
    {
        public InstallAnalytic(Version appVersion, string referrer) : base(ApplicationEventTypes.Install, appVersion)
        {
            // The referrer is stored unchecked, so it may be null.
            Referrer = referrer;
        }

        public string Referrer
        {
            get { return GetData<string>(ReferrerKey); }
            private set { this[ReferrerKey] = value; }
        }

        private const string ReferrerKey = "referrer";
    }

    public class PauseResumeAnalytic : AnalyticEvent
    {
        /// <summary>
        /// The verb follows the type: ApplicationEventTypes.Pause gives PauseVerb, and any other
        /// type, not only a resume, gives ResumeVerb.
        /// </summary>
        public PauseResumeAnalytic(AnalyticEventType eventType, PauseResumeReason reason)
            : base(AnalyticEventClass.Application, eventType,
                eventType == ApplicationEventTypes.Pause ? AnalyticEventVerb.PauseVerb : AnalyticEventVerb.ResumeVerb)
        {
            Reason = reason;
        }

        public PauseResumeReason Reason
        {
            get { return GetData<PauseResumeReason>(ReasonKey); }
            private set { this[ReasonKey] = value; }
        }

        private const string ReasonKey = "reason";
    }

    public class PauseAnalytic : PauseResumeAnalytic
    {
        public PauseAnalytic(PauseResumeReason reason) : base(ApplicationEventTypes.Pause, reason)
        {
        }
    }

    /// <summary>
    /// Minutes played so far in the game, sent by GameTimeMonitor.
    /// </summary>
    public class PlayTimeGameAnalytic : GameAnalytic
    {
        /// <summary>
        /// Builds on GameAnalytic with the game id, type PlayTime and verb Complete. Minutes is a
        /// float, so a partial value such as 2.5 is kept.
        /// </summary>
        public PlayTimeGameAnalytic(string gameId, float minutes)
            : base(gameId, GameEventTypes.PlayTime, AnalyticEventVerb.Complete)
        {
            Minutes = minutes;
        }

        public float Minutes
        {
            get { return GetData<float>(MinutesKey); }
            private set { this[MinutesKey] = value; }
        }

        private const string MinutesKey = "minutes";
    }

    public static class LoginEventTypes
    {
        /// <summary>
        /// One shared instance used as the Register event type.
        /// </summary>
        public static readonly AnalyticEventType Register = new AnalyticEventType("Register");
    }

    /// <summary>
    /// A user signed in or registered; an anonymous login is a guest.
    /// </summary>
    public class LoginUserAnalytic : AnalyticEvent
    {
        public LoginUserAnalytic(AnalyticEventType eventType, string username, string email, LoginProviderType loginType)
            : base(AnalyticEventClass.Login, eventType, AnalyticEventVerb.Success)
        {
            // Only the username is checked; email may be null or empty.
            Validation.CheckString(username, "username");
            Username = username;
            Email = email;
            LoginType = loginType;
            // Always false here; only a subclass can set IsUpgrade, and GuestUserName, through
            // their protected setters.
            IsUpgrade = false;
        }

        public string Username
        {
            get { return GetData<string>(UsernameKey); }
            private set { this[UsernameKey] = value; }
        }

        public string Email
        {
            get { return GetData<string>(EmailKey); }
            private set { this[EmailKey] = value; }
        }

        public LoginProviderType LoginType
        {
            get { return GetData<LoginProviderType>(LoginTypeKey); }
            private set { this[LoginTypeKey] = value; }
        }

        public bool IsGuest
        {
            // Derived from LoginType on each read rather than stored, so it needs no key of its
            // own.
            get { return LoginType == LoginProviderType.Anonymous; }
        }

        public bool IsUpgrade
        {
            get { return GetData<bool>(IsUpgradeKey); }
            protected set { this[IsUpgradeKey] = value; }
        }

        public string GuestUserName
        {
            get { return GetData<string>(GuestUserNameKey); }
            protected set { this[GuestUserNameKey] = value; }
        }

        private const string UsernameKey = "username";
        private const string EmailKey = "email";
        private const string LoginTypeKey = "loginType";
        private const string IsUpgradeKey = "isUpgrade";
        private const string GuestUserNameKey = "guestUserName";
    }
}
