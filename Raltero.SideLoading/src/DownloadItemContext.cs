namespace Raltero.SideLoading
{
    using Raltero.Utils;

    /// <summary>
    /// Provides contextual information about an item that is being evaluated/downloaded for a game app's dependency.
    /// </summary>
    public class DownloadItemContext
    {
        /// <summary>
        /// Pairs an asset with the helper used when resolving it; both are required.
        /// </summary>
        public DownloadItemContext(RalteroAsset ralteroAsset, IDependencyHelper dependencyHelper)
        {
            Validation.CheckNotNull(ralteroAsset, "ralteroAsset");
            Validation.CheckNotNull(dependencyHelper, "dependencyHelper");

            this.RalteroAsset = ralteroAsset;
            this.DependencyHelper = dependencyHelper;
        }

        public IDependencyHelper DependencyHelper { get; private set; }

        public RalteroAsset RalteroAsset { get; private set; }
    }
}
