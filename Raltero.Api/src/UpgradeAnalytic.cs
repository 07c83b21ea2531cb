/*
 * Launch-type analytic of the Upgrade type that also stores the version in use before the upgrade.
 */
namespace Raltero.Api
{
    using Raltero.Utils;
    using System;

    public class UpgradeAnalytic : LaunchTypeAnalytic
    {
        public UpgradeAnalytic(Version appVersion, Version priorVersion)
            : base(ApplicationEventTypes.Upgrade, appVersion)
        {
            // A null prior version is rejected, so the stored value is never null when built by
            // this constructor.
            Validation.CheckNotNull(priorVersion, "priorVersion");
            PriorVersion = priorVersion;
        }

        public Version PriorVersion 
        {
            get { return GetData<Version>(PriorVersionKey); }
            private set { this[PriorVersionKey] = value; }
        }

        private const string PriorVersionKey = "priorVersion";
    }    
}
