using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Raltero.Utils
{
    /// <summary>
    /// Provides a general configuration store that serves as a base for
    /// any specialized configuration store.
    /// </summary>
    public class BaseConfiguration : IEnumerable<KeyValuePair<string, object>>, IConfiguration
    {
        /// <summary>
        /// Copies items into a new dictionary, so later changes do not reach the source. Duplicate
        /// keys, including keys differing only in case, make ToDictionary throw ArgumentException.
        /// </summary>
        public BaseConfiguration(IEnumerable<KeyValuePair<string, object>> items)
        {
            Validation.CheckNotNull(items, "items");
            // Keys are case-insensitive, so "Timeout" and "TIMEOUT" name the same setting.
            ConfigurationData = items.ToDictionary(
                item => item.Key,
                item => item.Value,
                StringComparer.InvariantCultureIgnoreCase);
        }

        #region Helpers

        protected Dictionary<string, object> ConfigurationData { get; private set; }

        private bool GetBoolean(string key, bool defaultValue)
        {
            object settingValue = null;
            if (!ConfigurationData.TryGetValue(key, out settingValue))
            { return defaultValue; }
            // Convert.ToBoolean accepts "true"/"false" strings and numbers, where non-zero is
            // true, and maps a stored null to false. Other strings throw FormatException.
            return Convert.ToBoolean(settingValue);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the configuration enabled value.
        /// Will return the default value as false if the setting is not found.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value that will be returned if the setting is not found.</param>
        /// <returns>null if there is no setting</returns>
        public bool GetConfigurationEnabled(string key, bool defaultValue = false)
        {
            Validation.CheckString(key, "key");
            // The default applies only when the key is absent; a key stored with null returns
            // false.
            return GetBoolean(key, defaultValue);
        }

        /// <summary>
        /// Gets the configuration string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">A default value.</param>
        /// <returns>null if there is no setting</returns>
        public string GetConfigurationString(string key, string defaultValue = null)
        {
            Validation.CheckString(key, "key");
            // A stored null returns null even when a default is given.
            object settingValue = GetConfigurationValue(key, defaultValue);
            if (settingValue == null) { return null; }
            return settingValue.ToString();
        }

        /// <summary>
        /// Gets the configuration value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value that will be returned if the setting is not found.</param>
        /// <returns>null if there is no setting</returns>
        public object GetConfigurationValue(string key, object defaultValue = null)
        {
            Validation.CheckString(key, "key");
            object settingValue;
            // A stored null is returned as is and is not replaced by the default.
            if (!ConfigurationData.TryGetValue(key, out settingValue))
            { settingValue = defaultValue; }
            return settingValue;
        }

        /// <summary>
        /// Sets the configuration value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetConfigurationValue(string key, object value)
        {
            Validation.CheckString(key, "key");
            // Adds or overwrites. Nothing is marked dirty and no change is raised.
            ConfigurationData[key] = value;
        }
        #endregion

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            // Modifying the store while enumerating throws InvalidOperationException.
            return ConfigurationData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
