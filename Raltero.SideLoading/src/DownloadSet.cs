/*
 * Groups download items keyed by URL, starts them together, and turns their trackers' state
 * changes into set-level events: throttled progress updates, a per-item completion and a single
 * set completion. Items are added first; Start then attaches a tracker to every item before it
 * launches any download. HandleStateChanged recomputes the total size on Started and reports
 * progress on Active. On a final state it merges that item's stats into the set's stats and raises
 * DownloadComplete once every tracker is final. Progress and completion work is serialized with
 * lock(this).
 */
namespace Raltero.SideLoading
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Raltero.Utils;
    using Raltero.Utils.Net;
    using Raltero.Utils.Events;

    #endregion

    public class DownloadSet
    {
        private Dictionary<string, DownloadItem> downloadItems;
        /// <summary>
        /// Fraction from 0 to 1 reported by the last Update event, used by OnActive to throttle
        /// updates.
        /// </summary>
        private float lastUpdatePercent;
        private IDownloadStats downloadStats;
        private EventHandler<EventArgs> setCompleteListeners;
        private EventHandler<EventArgs> itemCompleteListeners;
        private EventHandler<EventArgs> updateListeners;

        public DownloadSet(object userData)
        {
            this.UserData = userData;
        }

        public event EventHandler<EventArgs> Update
        {
            add { this.updateListeners += value; }
            remove { this.updateListeners -= value; }
        }

        public event EventHandler<EventArgs> DownloadComplete
        {
            add
            {
                this.setCompleteListeners += value;
                // A listener added after the set already finished, an empty one included, is
                // called at once, so late subscribers still get the completion.
                if (this.IsComplete || this.CheckComplete())
                {
                    // If this set is already complete then send event process's immediately.
                    value(this, EventArgs.Empty);
                }
            }

            remove
            {
                this.setCompleteListeners -= value;
            }
        }

        
        public event EventHandler<EventArgs> ItemComplete
        {
            add { this.itemCompleteListeners += value; }
            remove { this.itemCompleteListeners -= value; }
        }

        public object UserData { get; private set; }

        public IEnumerable<DownloadItem> DownloadItems
        {
            get { return this.InternalDownloadItems.Values; }
        }

        public bool IsComplete { get; private set; }

        /// <summary>
        /// True whenever CalculateTotalSize could not sum the sizes, which includes a set with no
        /// items.
        /// </summary>
        public bool IsIndeterminate { get; private set; }
        
        /// <summary>
        /// Sum of all item sizes, or 0 as soon as any item's size is unknown.
        /// </summary>
        public long TotalSize { get; private set; }

        public float PercentComplete
        {
            get
            {
                // If indeterminate then report it as 50% complete.
                if (IsIndeterminate)
                {
                    return 0.5f;
                }

                float percent = 0;
                if (TotalSize > 0)
                {
                    // Counts bytes from items still in progress and from items that finished
                    // Complete. A cancelled or failed item's bytes drop out, so the value can go
                    // down. With TotalSize 2000, one item complete at 1000 bytes and another
                    // active at 400, the result is 1400 / 2000 = 0.7.
                    ulong totalBytes = 0;
                    // Monitor locks are reentrant, so this also works when OnActive calls in while
                    // already holding the lock.
                    lock (this)
                    {
                        foreach (DownloadItem downloadItem in DownloadItems)
                        {
                            if (downloadItem.DownloadTracker != null)
                            {
                                if (downloadItem.DownloadTracker.IsFinal)
                                {
                                    if (downloadItem.DownloadTracker.State ==
                                        DownloadTracker.DownloadState.Complete)
                                    {
                                        totalBytes += downloadItem.DownloadTracker.BytesRead;
                                    }
                                } else
                                {
                                    totalBytes += downloadItem.DownloadTracker.BytesRead;
                                }
                            }
                        }
                    }
                    percent = (float)totalBytes / TotalSize;
                }
                return percent;
            }
        }

        public IDownloadStats DownloadStats
        {
            get { return downloadStats ?? (downloadStats = new DownloadStats()); }
        }

        public T GetUserData<T>()
        {
            return (T)UserData;
        }

        public DownloadItem Add(DownloadItem downloadItem)
        {
            // Items are keyed by URL, so a second item with the same URL makes Dictionary.Add
            // throw. Each add recomputes the total size.
            InternalDownloadItems.Add(downloadItem.Url, downloadItem);
            CalculateTotalSize();
            return downloadItem;
        }

        public DownloadItem Add(string url, string targetPath, object userData)
        {
            // Because the receiver is null here, the DownloadItem constructor rejects a null
            // targetPath.
            return Add(new DownloadItem(url, null, targetPath, userData));
        }

        private void CalculateTotalSize()
        {
            // One unknown size zeroes the whole total. For sizes 500, 0 and 300, the loop stops at
            // the second item, TotalSize becomes 0 and IsIndeterminate becomes true.
            long totalSize = 0;
            foreach (DownloadItem downloadItem in InternalDownloadItems.Values)
            {
                long size = downloadItem.Size;
                if (size <= 0)
                {
                    // Assume it cannot be calculated, so stop.
                    totalSize = 0;
                    break;
                }
                totalSize += size;
            }

            TotalSize = totalSize;
            IsIndeterminate = TotalSize == 0;
        }

        public void Start()
        {
            // An empty set completes at once, and IsComplete then lets later DownloadComplete
            // subscribers be called immediately.
            if (InternalDownloadItems.Count == 0)
            {
                SendDownloadComplete();
                return;
            }

            // Every tracker is attached before any download begins. Setting the tracker subscribes
            // the item's own handler first, and the set's handler is added after it. Delegates run
            // in subscription order, so on Complete the item's stats are updated before the set
            // merges them. A second Start fails because the tracker setter rejects reassignment.
            foreach (DownloadItem downloadItem in InternalDownloadItems.Values)
            {
                if (downloadItem.DataReceiver == null)
                {
                    downloadItem.DataReceiver = new FileReceiver(downloadItem.TargetPath);
                }

                DownloadTracker tracker = new DownloadTracker(downloadItem.Url, downloadItem, this);
                // This will install an event handler on the tracker.
                downloadItem.DownloadTracker = tracker;
                tracker.StateChanged += HandleStateChanged;
            }

            foreach (DownloadItem downloadItem in InternalDownloadItems.Values)
            {
                IWebRequestState state = null;

                Uri uri = new Uri(downloadItem.Url);
                // Only URLs with the jar scheme get a UnityWebRequestState; all other URLs pass
                // null. new Uri throws for a URL that is not absolute.
                if (uri.Scheme == "jar")
                {
                    state = new UnityWebRequestState();
                }

                downloadItem.DownloadClient = HttpDownloadClient.Download(downloadItem.Url,
                    downloadItem.DataReceiver, downloadItem.DownloadTracker, state);
            }
        }

        public void Pause(bool pause)
        {
            foreach (DownloadItem downloadItem in DownloadItems)
            {
                // Items without a client, such as those in a set that has not been started, are
                // skipped, so Pause before Start does nothing.
                if (downloadItem.DownloadClient != null)
                {
                    downloadItem.DownloadClient.Pause(pause);
                }
            }
        }

        /// <summary>
        /// Forwards an external pause-state change; a true value pauses every started download and
        /// false resumes them.
        /// </summary>
        public void HandleGameDownloadPauseStateUpdated(object sender, ValueChangedEventArgs<bool> e)
        {
            Pause(e.Value);
        }

        private Dictionary<string, DownloadItem> InternalDownloadItems
        {
            get
            {
                if (downloadItems == null)
                {
                    downloadItems = new Dictionary<string, DownloadItem>();
                }
                return downloadItems;
            }
        }

        private bool CheckComplete()
        {
            // An empty set is never complete by this check. Only Start's immediate completion
            // marks it complete.
            if (downloadItems == null || downloadItems.Count == 0)
            {
                return false;
            }

            foreach (DownloadItem downloadItem in DownloadItems)
            {
                // Every item needs a tracker whose IsFinal is true, so cancelled or failed items
                // end the set just as completed ones do.
                if (downloadItem.DownloadTracker == null ||
                    !downloadItem.DownloadTracker.IsFinal)
                {
                    return false;
                }
            }
            return true;
        }

        private void OnActive()
        {
            // The following ensures that we don't send too many update events given progress on a fast download.
            lock (this)
            {
                float percentComplete = PercentComplete;
                // Update fires only when progress grew by at least 0.01 since the last event. If
                // the last value was 0.30, a reading of 0.305 sends nothing, while 0.312 sends an
                // event and stores 0.312. An indeterminate set always reads 0.5, so it sends only
                // its first update. Listeners run while the lock is held.
                if (percentComplete >= (lastUpdatePercent + 0.01f))
                {
                    lastUpdatePercent = percentComplete;

                    if (updateListeners != null)
                    {
                        updateListeners(this, EventArgs.Empty);
                    }
                }
            }
        }

        private void SendDownloadComplete()
        {
            // The IsComplete guard makes completion fire once, even when several final states
            // arrive. WhenCompleted is stamped here because DownloadStats.Add does not copy it.
            if (!IsComplete)
            {
                IsComplete = true;
                DownloadStats.WhenCompleted = DateTime.UtcNow;

                // Call a completion.
                if (setCompleteListeners != null)
                {
                    setCompleteListeners(this, EventArgs.Empty);
                }
            }
        }

        private void HandleStateChanged(object sender, EventArgs e)
        {
            var downloadTracker = sender as DownloadTracker;
            if (downloadTracker == null)
            {
                return;
            }

            switch (downloadTracker.State)
            {
                case DownloadTracker.DownloadState.Started:
                    // Trackers may know their sizes once started, so the total is rebuilt and the
                    // set may stop being indeterminate.
                    CalculateTotalSize();
                    break;

                case DownloadTracker.DownloadState.Active:
                    OnActive();
                    break;

                case DownloadTracker.DownloadState.Complete:
                case DownloadTracker.DownloadState.Cancelled:
                case DownloadTracker.DownloadState.Failed:
                    // The handler is removed first so the final state is handled only once per
                    // tracker. The item comes from the tracker's user data, which Start set to the
                    // item. ItemComplete is raised with the item, not the set, as sender.
                    downloadTracker.StateChanged -= HandleStateChanged;
                    lock (this)
                    {
                        var downloadItem = downloadTracker.GetUserData<DownloadItem>();
                        DownloadStats.Add(downloadItem.DownloadStats);

                        if (itemCompleteListeners != null)
                        {
                            itemCompleteListeners(downloadItem, EventArgs.Empty);
                        }

                        // Time to see if our download set is complete.
                        if (CheckComplete())
                        {
                            SendDownloadComplete();
                        }
                    }
                    break;
            }
        }
    }
}
