#region UsingDirectives

using System;
using System.Collections.Generic;
using Raltero.Utils;
using UnityEngine;

#endregion

namespace Raltero.Api
{
    /// <summary>
    /// Implements RALTERO mobile specific client configuration.
    /// </summary>
    public class RalteroConfiguration : BaseConfiguration, IRalteroConfiguration
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RalteroConfiguration" /> class.
        /// </summary>
        public RalteroConfiguration(Dictionary<string, object> configData) : base(configData)
        {
        }

        #endregion

        #region Constants and Fields

        private const string CdnUrlKey = "cdn_url";
        private const string SessionTimeoutKey = "session_timeout";
        private const string AllowGuestModeRegistrationKey = "guest_mode_register";
        private const string AllowGuestModeLoginKey = "guest_mode_login";
        [Obsolete] private const string PlayhavenPromotionKey = "playhaven_promotion";
        private const string RateAfterLoginsKey = "rate_logins";
        private const string RateAfterDaysNoThanksKey = "rate_days_nothanks";
        private const string RateAfterDaysReminderKey = "rate_days_remind";
        private const string SendAnalyticsKey = "send_analytics";
        private const string ReportAnalyticsKey = "report_analytics";

        private const string StorePurchaseTimeoutKey = "store_purchase_timeout";
        private const string StoreGetProductTimeoutKey = "store_getproduct_timeout";
        private const string StoreRefreshIntervalKey = "store_refresh_interval";
        private const string BoostPurchasingAvailableKey = "boost_purchasing_available";

        private const string OptionalDownloadTimeoutKey = "optional_download_timeout";

        private const string AnnouncementsFeatureEnabledKey = "announcements_feature_enabled";

        private const string ManifestRefreshIntervalKey = "manifest_refresh_interval";
        
        private const string ConfigurationRefreshIntervalKey = "configuration_refresh_interval";
        
        private const string UseProxyClientPlusKey = "use_proxy_client_plus";
        private const string MesmoMobileIndexUrlKey = "mesmo_mobile_index_url";
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the configuration data.
        /// </summary>
        /// <value>
        /// The configuration data.
        /// </value>
        public Dictionary<string, object> ConfigurationData
        {
            get
            {
                return base.ConfigurationData;
            }
        }

        /// <summary>
        /// Gets or sets the CDN URL.
        /// </summary>
        /// <value>The CDN URL.</value>
        /// <remarks>
        /// Full URL where shared content is located, such as translations and remote product catalog.
        /// </remarks>
        public String CdnUrl
        {
            get
            {
                return GetConfigurationString(CdnUrlKey, null);
            }
            set
            {
                // An invalid URL is rejected before it is stored.
                Validation.CheckString(value, "value");
                SetConfigurationValue(CdnUrlKey, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [playhaven enabled].
        /// </summary>
        /// <value><c>true</c> if [playhaven enabled]; otherwise, <c>false</c>.</value>
        [Obsolete]
        public bool PlayhavenEnabled
        {
            get
            {
                // Always false, whatever the configuration holds.
                return false;
            }
        }

        /// <summary>
        /// Gets the timeout to automatically log-off user.
        /// </summary>
        /// <value>The session timeout.</value>
        /// <remarks>
        /// Session timeout of 0 means immediate timeout, infinite means never timeout.
        /// </remarks>
        public TimeSpan SessionTimeout
        {
            get
            {
                // A missing key means the session never times out. A present value is read as
                // milliseconds, so 0 times out at once and 900000 gives 15 minutes.
                var timeoutValue = GetConfigurationValue(SessionTimeoutKey, null);
                if (timeoutValue == null)
                {
                    return TimeSpan.MaxValue;
                }
                else
                {
                    // Convert.ToInt64 throws on a value that is not numeric, for example a
                    // non-numeric string.
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(timeoutValue));
                }
            }
        }

        /// <summary>
        /// Indicates if prompting during log in for guest mode continuation is allowed.
        /// </summary>
        public bool AllowGuestModeLogin
        {
            get
            {
                return GetConfigurationEnabled(AllowGuestModeLoginKey, false);
            }
        }

        /// <summary>
        /// Indicates if prompting in registration form for guest mode continuation is allowed.
        /// </summary>
        public bool AllowGuestModeRegistration
        {
            get
            {
                return GetConfigurationEnabled(AllowGuestModeRegistrationKey, false);
            }
        }

        /// <summary>
        /// Gets the number of logins required before prompting for rating.
        /// </summary>
        /// <remarks>
        /// Rates minimum is always computed from current USER lifecycle, not from APP lifecycle.
        /// </remarks>
        /// <value>
        /// The rate after logins.
        /// </value>
        public int RateAfterLogins
        {
            get
            {
                // A missing key yields int.MaxValue, which in effect means the rating prompt is
                // never reached by login count.
                var value = GetConfigurationValue(RateAfterLoginsKey, null);
                if (value == null)
                {
                    return int.MaxValue;
                }
                else
                {
                    return Convert.ToInt32(value);
                }
            }
        }

        /// <summary>
        /// Gets the number of days after 'Not thanks' answer.
        /// </summary>
        /// <value>
        /// The rate after not thanks answer.
        /// </value>
        public TimeSpan RateAfterDaysNoThanks
        {
            get
            {
                // A missing key yields TimeSpan.MaxValue. Otherwise the value is a whole number of
                // days, so 7 gives 7 days.
                var value = GetConfigurationValue(RateAfterDaysNoThanksKey, null);
                if (value == null)
                {
                    return TimeSpan.MaxValue;
                }
                else
                {
                    return TimeSpan.FromDays(Convert.ToInt32(value));
                }
            }
        }

        /// <summary>
        /// Gets the number of days before asking for rating again.
        /// </summary>
        /// <value>
        /// The rate after remind answer.
        /// </value>
        public TimeSpan RateAfterDaysReminder
        {
            get
            {
                // Same rule as the "No thanks" delay: a missing key means never, otherwise a count
                // of whole days.
                var value = GetConfigurationValue(RateAfterDaysReminderKey, null);
                if (value == null)
                {
                    return TimeSpan.MaxValue;
                }
                else
                {
                    return TimeSpan.FromDays(Convert.ToInt32(value));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether is collected analytics should be sent.
        /// </summary>
        /// <value><c>true</c> if is collected analytics should be sent; otherwise, <c>false</c>.</value>
        public bool IsSendAnalyticsEnabled
        {
            get
            {
                return GetConfigurationEnabled(SendAnalyticsKey, false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is collected analytics should be reported.
        /// </summary>
        /// <value><c>true</c> if is collected analytics should be reported; otherwise, <c>false</c>.</value>
        public bool IsReportAnalyticsEnabled
        {
            get
            {
                return GetConfigurationEnabled(ReportAnalyticsKey, false);
            }
        }

        /// <summary>
        /// Gets the timeout for complete purchase flow.
        /// </summary>
        /// <value>The store purchase timeout.</value>
        /// <remarks>
        /// Store timeout of 0 means immediate timeout, infinite means never timeout.
        /// </remarks>
        public TimeSpan StorePurchaseTimeout
        {
            get
            {
                // A missing key falls back to 2 minutes. A configured value is in milliseconds, so
                // 120000 matches that default.
                var timeoutValue = GetConfigurationValue(StorePurchaseTimeoutKey, null);
                if (timeoutValue == null)
                {
                    return TimeSpan.FromMinutes(2);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(timeoutValue));
                }
            }
        }

        /// <summary>
        /// Gets the timeout for obtaining detailed information about products.
        /// </summary>
        /// <value>The store detailed information timeout.</value>
        /// <remarks>
        /// Store timeout of 0 means immediate timeout, infinite means never timeout.
        /// </remarks>
        public TimeSpan StoreGetProductTimeout
        {
            get
            {
                // A missing key falls back to 2 minutes; a configured value is in milliseconds.
                var timeoutValue = GetConfigurationValue(StoreGetProductTimeoutKey, null);
                if (timeoutValue == null)
                {
                    return TimeSpan.FromMinutes(2);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(timeoutValue));
                }
            }
        }

        /// <summary>
        /// Gets the interval for product receipt verification loop.
        /// </summary>
        /// <value>The store products refresh interval.</value>
        /// <remarks>
        /// Infinite refresh interval is not supported.
        /// </remarks>
        public TimeSpan StoreRefreshInterval
        {
            get
            {
                // A missing key falls back to 5 minutes. Unlike the timeouts there is no infinite
                // default, and a configured value is in milliseconds.
                var intervalValue = GetConfigurationValue(StoreRefreshIntervalKey, null);
                if (intervalValue == null)
                {
                    return TimeSpan.FromMinutes(5);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(intervalValue));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether boost purchase icons are shown
        /// </summary>
        /// <value><c>true</c> if boos purchasing is available; otherwise, <c>false</c>.</value>
        public bool BoostPurchasingAvailable
        {
            get
            {
                // Unlike the other flags, this one defaults to true when the key is absent.
                return GetConfigurationEnabled(BoostPurchasingAvailableKey, true);
            }
        }

        /// <summary>
        /// Gets the timeout for optional assets downloads.
        /// </summary>
        /// <value>The optional download timeout.</value>
        public TimeSpan OptionalDownloadTimeout
        {
            get
            {
                // A missing key falls back to 10 seconds; a configured value is in milliseconds.
                var timeoutValue = GetConfigurationValue(OptionalDownloadTimeoutKey, null);
                if (timeoutValue == null)
                {
                    return TimeSpan.FromSeconds(10);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(timeoutValue));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [announcements feature enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [announcements feature enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool AnnouncementsFeatureEnabled
        {
            get
            {
                return GetConfigurationEnabled(AnnouncementsFeatureEnabledKey, false);
            }
        }

        /// <summary>
        /// Gets the interval for manifest refresh.
        /// </summary>
        /// <value>The manifest refresh interval.</value>
        public TimeSpan ManifestRefreshInterval
        {
            get
            {
                // A missing key falls back to 60 minutes; a configured value is in milliseconds,
                // so 3600000 matches that default.
                var intervalValue = GetConfigurationValue(ManifestRefreshIntervalKey, null);
                if (intervalValue == null)
                {
                    return TimeSpan.FromMinutes(60);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(intervalValue));
                }
            }
        }
        
        /// <summary>
        /// Gets the interval for configuraion (remote settings) refresh.
        /// </summary>
        /// <value>The remote settings refresh interval.</value>
        public TimeSpan ConfigurationRefreshInterval
        {
            get
            {
                // A missing key falls back to 60 minutes; a configured value is in milliseconds.
                var intervalValue = GetConfigurationValue(ConfigurationRefreshIntervalKey, null);
                if (intervalValue == null)
                {
                    return TimeSpan.FromMinutes(60);
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Convert.ToInt64(intervalValue));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether to user grab client+ assets from proxy client.
        /// </summary>
        /// <value><c>true</c> if use proxy client plus assets; otherwise, <c>false</c>.</value>
        public bool UseProxyClientPlus
        {
            get
            {
                return GetConfigurationEnabled(UseProxyClientPlusKey, false);
            }
        }
        
        /// <summary>
        /// Gets the Mesmo Mobile Index URL, which powers certain mesmo in-game offers.
        /// </summary>
        public String MesmoMobileIndexUrl
        {
            get
            {
                return GetConfigurationString(MesmoMobileIndexUrlKey, null);
            }
        }
 
        #endregion
    }
}
