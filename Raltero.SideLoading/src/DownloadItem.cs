/*
 * Describes one URL to fetch and where its bytes should go, and records that item's timing and
 * counts by listening to the tracker attached to it. The owning download set fills in the receiver
 * (when only a path was given), the tracker and the client when it starts. Setting the tracker
 * subscribes HandleStateChanged, which fills DownloadStats and unsubscribes once a final state
 * arrives.
 */
namespace Raltero.SideLoading
{
    #region Using Directives

    using System;
    using Raltero.Utils;
    using Raltero.Utils.Net;

    #endregion

    public class DownloadItem
    {
        private IDownloadStats downloadStats;
        private DownloadTracker downloadTracker;

        public DownloadItem(string url, IDataReceiver dataReceiver, string targetPath, object userData)
        {
            Validation.CheckString(url, "url");

            // With only a target path, DownloadSet.Start later wraps that path in a FileReceiver.
            if (dataReceiver == null && targetPath == null)
            {
                throw new ArgumentException("Either DataReceiver and/or TargetPath must be specified");
            }

            Url = url;
            DataReceiver = dataReceiver;
            TargetPath = targetPath;
            UserData = userData;
        }

        public string Url { get; private set; }

        public object UserData { get; private set; }

        public IDataReceiver DataReceiver { get; protected internal set; }

        public string TargetPath { get; protected internal set; }

        public DownloadTracker DownloadTracker
        {
            get
            {
                return this.downloadTracker;
            }

            protected internal set
            {
                Validation.CheckNotNull(value, "value");
                // A second assignment throws, so the item stays bound to one tracker and its
                // handler is never subscribed twice.
                if (this.downloadTracker != null)
                {
                    throw new InvalidOperationException("DownloadTracker already established for DownloadItem");
                }

                this.downloadTracker = value;
                // This subscription is the only thing that fills DownloadStats; an item that never
                // gets a tracker keeps empty stats.
                this.downloadTracker.StateChanged += this.HandleStateChanged;
            }
        }

        public IDownloadStats DownloadStats
        {
            // The stats object is created on first read, so this handler and the owning set share
            // the same instance.
            get { return downloadStats ?? (downloadStats = new DownloadStats()); }
        }

        /// <summary>
        /// Calculates the expected size of the item, or <b>0</b> if it cannot be determined.
        /// </summary>
        public long ExpectedSize { get; protected internal set; }

        /// <summary>
        /// Gets the size of the item in bytes.
        /// </summary>
        public long Size
        {
            get
            {
                // Size comes from one of three sources: the bytes actually read once the tracker
                // is final and Complete, the tracker's Size while it is positive, or ExpectedSize,
                // where 0 means unknown. With ExpectedSize 1000 and a tracker reporting 1200, it
                // is 1200; once Complete with 1180 bytes read, it is 1180.
                long size = ExpectedSize;
                if (DownloadTracker != null)
                {
                    if (DownloadTracker.IsFinal && DownloadTracker.State == DownloadTracker.DownloadState.Complete)
                    {
                        size = (long)DownloadTracker.BytesRead;
                    }
                    else if (DownloadTracker.Size > 0)
                    {
                        size = DownloadTracker.Size;
                    }
                }
                return size;
            }
        }

        protected internal HttpDownloadClient DownloadClient { get; set; }

        public T GetUserData<T>()
        {
            // A T that does not match the stored object makes the cast throw InvalidCastException.
            return (T)this.UserData;
        }

        private void HandleStateChanged(object sender, EventArgs e)
        {
            DownloadTracker tracker = (DownloadTracker)sender;
            switch (tracker.State)
            {
                case DownloadTracker.DownloadState.Started:
                    this.DownloadStats.WhenStarted = DateTime.UtcNow;
                    break;

                // Only completion adds bytes, taking BytesRead from the tracker that raised the
                // event. Removing the handler keeps later events from that tracker from counting
                // the item again.
                case DownloadTracker.DownloadState.Complete:
                    this.DownloadStats.WhenCompleted = DateTime.UtcNow;
                    ++this.DownloadStats.CompletedItems;
                    this.DownloadStats.TotalBytes += tracker.BytesRead;

                    // The only state we're interested in while monitoring, after that we don't need to keep up with a listener.
                    tracker.StateChanged -= this.HandleStateChanged;
                    break;

                // Cancelled and Failed both count as one non-completed item and add no bytes.
                case DownloadTracker.DownloadState.Cancelled:
                case DownloadTracker.DownloadState.Failed:
                    ++this.DownloadStats.NonCompletedItems;

                    // We're no longer interested in listening for this event.
                    tracker.StateChanged -= this.HandleStateChanged;
                    break;
            }
        }
    }
}
