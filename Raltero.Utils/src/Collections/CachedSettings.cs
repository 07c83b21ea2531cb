/*
 * Keeps a string-keyed property set in a JSON file. The constructor loads the file if it exists,
 * setters mark the set dirty, and Commit writes the whole dictionary back through MiniJSON. With
 * AutoCommit on, every change is written at once from OnDirtyChanged. DateTime and TimeSpan values
 * are stored as tick counts, and the typed getters convert stored values back with Convert,
 * returning the given default or null for a missing key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Raltero.Utils.Events;
using MiniJSON;

namespace Raltero.Utils.Collections
{
    /// <summary>
    /// Support for settings that are cached between sessions.
    /// These settings are generally stored in a local format
    /// that is set up on a per-user basis.
    /// </summary>
    public class CachedSettings : PropertySet<string, object>, ICachedSettings
    {
        #region Constructors

        /// <summary>
        /// Creates a local cached settings
        /// </summary>
        /// <param name="path"></param>
        public CachedSettings(string path)
        {
            Validation.CheckString(path, "path");
            this.Path = path;
            LoadSettings(path);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Off by default; while it is on, each change is committed immediately and DirtyChanged
        /// listeners are not notified.
        /// </summary>
        public bool AutoCommit { get; set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; private set; }

        /// <summary>
        /// Commits changes, if there are any
        /// </summary>
        public void Commit()
        {
            if (IsDirty)
            {
                // The full path is resolved first so that a bare file name still yields a
                // directory; StreamWriter needs that directory to exist.
                string directoryName = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
                if (!Directory.Exists(directoryName)) { Directory.CreateDirectory(directoryName); }
                // Passing false overwrites the file, so it holds exactly the current dictionary
                // rather than an appended history.
                StreamWriter writer = new StreamWriter(Path, false);
                try
                {
                    writer.Write(MiniJSON.Json.Serialize(this.Properties));
                    // Cleared only after a successful write, so a failed write leaves the set
                    // dirty for a later Commit; the finally block closes the writer either way.
                    IsDirty = false;
                }
                finally { writer.Close(); }
            }
        }

        public bool GetPropertyAsBoolean(string key, bool defaultValue)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return defaultValue; }
            // Convert is used rather than a cast because values read back from JSON may be a
            // different boxed type than the one stored, for example a long where an int was set.
            return Convert.ToBoolean(value);
        }

        public int GetPropertyAsInt32(string key, int defaultValue)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return defaultValue; }
            return Convert.ToInt32(value);
        }

        public long GetPropertyAsInt64(string key, long defaultValue)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return defaultValue; }
            return Convert.ToInt64(value);
        }

        public float GetPropertyAsFloat(string key, float defaultValue)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return defaultValue; }
            return Convert.ToSingle(value);
        }

        public double GetPropertyAsDouble(string key, double defaultValue)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return defaultValue; }
            return Convert.ToDouble(value);
        }

        public DateTime GetPropertyAsDateTime(string key, DateTime defaultValue)
        {
            // A missing key yields defaultValue.Ticks, so the result matches the default in value
            // but, like any value rebuilt from ticks, has DateTimeKind.Unspecified.
            var ticks = GetPropertyAsInt64(key, defaultValue.Ticks);
            return new DateTime(ticks);
        }

        public TimeSpan GetPropertyAsTimeSpan(string key, TimeSpan defaultValue)
        {
            var ticks = GetPropertyAsInt64(key, defaultValue.Ticks);
            return new TimeSpan(ticks);
        }

        public DateTime? GetPropertyAsDateTime(string key)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return null; }
            return new DateTime(Convert.ToInt64(value));
        }

        public TimeSpan? GetPropertyAsTimeSpan(string key)
        {
            object value;
            if (!this.TryGetProperty(key, out value)) { return null; }
            // The indexer stored ticks, so a stored 10,000,000 comes back as a one-second
            // TimeSpan.
            return new TimeSpan(Convert.ToInt64(value));
        }

        public int? GetPropertyAsInt32(string key)
        {
            // Stays null when the key is absent, which separates a missing setting from a stored
            // zero.
            int? value = null;
            object valueAsObject;
            if (this.TryGetProperty(key, out valueAsObject))
            { value = Convert.ToInt32(valueAsObject); }
            return value;
        }

        public long? GetPropertyAsInt64(string key)
        {
            long? value = null;
            object valueAsObject;
            if (this.TryGetProperty(key, out valueAsObject))
            { value = Convert.ToInt64(valueAsObject); }
            return value;
        }

        public float? GetPropertyAsFloat(string key)
        {
            float? value = null;
            object valueAsObject;
            if (this.TryGetProperty(key, out valueAsObject))
            { value = Convert.ToSingle(valueAsObject); }
            return value;
        }

        public double? GetPropertyAsDouble(string key)
        {
            double? value = null;
            object valueAsObject;
            if (this.TryGetProperty(key, out valueAsObject))
            { value = Convert.ToDouble(valueAsObject); }
            return value;
        }

        /// <summary>
        /// Sets the <see cref="object"/> with the specified key.
        /// </summary>
        /// <value></value>
        public override object this[string key]
        {
            set
            {
                if (value != null)
                {
                    // DateTime and TimeSpan are flattened to ticks so that they serialize as plain
                    // JSON numbers and round-trip through the tick-based getters.
                    if (value is DateTime) { value = ((DateTime)value).Ticks; }
                    else if (value is TimeSpan) { value = ((TimeSpan)value).Ticks; }
                }
                // The base setter stores the value and sets IsDirty, which may trigger an
                // automatic Commit. Only then does it raise ItemChanged, so listeners run after
                // any write.
                base[key] = value;
            }
        }

        /// <summary>
        /// Raised when a setting is changed
        /// </summary>
        public event EventHandler<ItemChangeEventArgs<string, object>> SettingChanged
        {
            // These are the same listeners as ItemChanged, exposed under a settings name.
            add { ItemChanged += value; }
            remove { ItemChanged -= value; }
        }

        /// <summary>
        /// Called when the dirty state of this instance is changed.
        /// </summary>
        protected override void OnDirtyChanged(bool value)
        {
            // Commit sets IsDirty back to false, which re-enters this method with false and does
            // nothing, so one change causes one write.
            if (this.AutoCommit)
            {
                // If we are now dirty...
                if (value) { Commit(); }
            }
            else
            {
                base.OnDirtyChanged(value);
            }
        }
        #endregion

        #region Helpers

        private void LoadSettings(string path)
        {
            if (File.Exists(path))
            {
                StreamReader reader = new StreamReader(this.Path);
                try
                {
                    // The as cast yields null when the top level of the JSON is not an object.
                    var settings = MiniJSON.Json.Deserialize(reader.ReadToEnd()) as Dictionary<string, object>;
                    Properties = settings;
                    this.IsDirty = false;
                }
                finally { reader.Close(); }
            }
        }

        #endregion
    }
}
