namespace Raltero.Utils
{
	/// <summary>
	/// A store of configuration values by case-insensitive key.
	/// </summary>
	public interface IConfiguration
	{
		bool GetConfigurationEnabled(string key, bool defaultValue = false);

		string GetConfigurationString(string key, string defaultValue = null);

		object GetConfigurationValue(string key, object defaultValue = null);

		void SetConfigurationValue(string key, object value);
	}
}
