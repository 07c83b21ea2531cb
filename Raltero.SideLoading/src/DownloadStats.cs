namespace Raltero.SideLoading
{
    using System;
    using Raltero.Utils;

    /// <summary>
    /// Structure to keep track of download statistics.
    /// </summary>
    public class DownloadStats : IDownloadStats
    {
        /// <summary>
        /// All values start empty: null times and zero counts.
        /// </summary>
        public DownloadStats()
        {
        }

        public void Add(IDownloadStats other)
        {
            Validation.CheckNotNull(other, "other");

            // Keeps the earliest known start: only the first merged item that has a start time
            // sets it.
            if (!WhenStarted.HasValue)
            {
                WhenStarted = other.WhenStarted;
            }

            // WhenCompleted is not merged; the owning set stamps it itself.
            TotalBytes += other.TotalBytes;
            CompletedItems += other.CompletedItems;
            NonCompletedItems += other.NonCompletedItems;
        }

        /// <summary>
        /// Gets/Sets the time at which the first item in the set download started.
        /// </summary>
        public DateTime? WhenStarted { get; set; }

        /// <summary>
        /// Gets/Sets the time at which the last item in the set download completed.
        /// </summary>
        public DateTime? WhenCompleted { get; set; }

        /// <summary>
        /// Gets the duration of the set of downloads.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                // Null unless both times are set; TotalSeconds maps that to 0.
                return WhenStarted.HasValue && WhenCompleted.HasValue ? WhenCompleted.Value - WhenStarted.Value : (TimeSpan?) null;
            }
        }

        /// <summary>
        /// Gets the total duration in seconds.
        /// </summary>
        public float TotalSeconds
        {
            get
            {
                TimeSpan? ts = Duration;
                return ts != null ? (float)ts.Value.TotalSeconds : 0;
            }
        }

        /// <summary>
        /// Gets/Sets the total bytes downloaded.
        /// </summary>
        /// <remarks>
        /// This is incremented as items finish.
        /// </remarks>
        public ulong TotalBytes { get; set; }

        /// <summary>
        /// The total number of items involved.
        /// </summary>
        public int TotalItems
        {
            get { return CompletedItems + NonCompletedItems; }
        }

        /// <summary>
        /// Gets/Sets the total number of items whose download completed successfully.
        /// </summary>
        public int CompletedItems { get; set; }

        /// <summary>
        /// Gets/Sets the total number of items whose download did not complete successfully.
        /// </summary>
        public int NonCompletedItems { get; set; }

        /// <summary>
        /// Determines the rate at which items completed. (CompletedItems/TotalItems).
        /// </summary>
        public float CompletionRate
        {
            get
            {
                // Zero items give a rate of 0, avoiding division by zero; e.g. 3 completed and 1
                // failed give 0.75.
                return TotalItems > 0 ? ((float)CompletedItems/TotalItems) : 0;
            }
        }

        public float ErrorRate
        {
            get
            {
                return TotalItems > 0 ? ((float) NonCompletedItems/TotalItems) : 0;
            }
        }

        public object UserData { get; set; }
    }
}
