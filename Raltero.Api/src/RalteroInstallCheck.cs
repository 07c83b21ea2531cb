namespace Raltero.Api
{
    using System;
    using System.IO;
    using Raltero.Utils;

    /// <summary>
    /// Keeps the version that last ran in a marker file in the user folder.
    /// </summary>
    public static class RalteroInstallCheck
    {
        private const string VersionMarkerFile = "installed.version";

        /// <summary>
        /// No marker means a new install, an older marker an upgrade from priorVersion. The marker
        /// is then set to the running version.
        /// </summary>
        public static RalteroInstallState PerformRalteroInstallCheck(string userFolder, Version version, out Version priorVersion)
        {
            Validation.CheckString(userFolder, "userFolder");
            Validation.CheckNotNull(version, "version");

            string markerPath = Path.Combine(userFolder, VersionMarkerFile);
            priorVersion = File.Exists(markerPath) ? new Version(File.ReadAllText(markerPath).Trim()) : null;

            RalteroInstallState state = RalteroInstallState.Unchanged;
            if (priorVersion == null)
            {
                state = RalteroInstallState.Install;
            }
            else if (priorVersion < version)
            {
                state = RalteroInstallState.Upgrade;
            }

            if (state != RalteroInstallState.Unchanged)
            {
                Directory.CreateDirectory(userFolder);
                File.WriteAllText(markerPath, version.ToString());
            }
            return state;
        }
    }
}
