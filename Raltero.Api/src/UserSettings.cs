/*
 * Keeps the player's audio choice in user.settings.json in the user folder, reading and writing it
 * through one CachedSettings instance that is created with AutoCommit set.
 */
namespace Raltero.Api
{
    using System.IO;
    using Raltero.Utils.Collections;

    /// <summary>
    /// The player's own settings, kept in the user folder between sessions.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        private const string AudioStateKey = "audio_state";
        private readonly CachedSettings settings;

        public UserSettings(string userFolder)
        {
            settings = new CachedSettings(Path.Combine(userFolder, "user.settings.json")) { AutoCommit = true };
        }

        public bool AudioState
        {
            // Passes true as the fallback, so audio counts as on until a value has been stored.
            get { return settings.GetPropertyAsBoolean(AudioStateKey, true); }
            set { settings[AudioStateKey] = value; }
        }
    }
}
