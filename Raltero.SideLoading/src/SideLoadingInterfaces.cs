namespace Raltero.SideLoading
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The numbers of a download: when it ran, what it moved and how many items finished.
    /// </summary>
    public interface IDownloadStats
    {
        DateTime? WhenStarted { get; set; }

        DateTime? WhenCompleted { get; set; }

        TimeSpan? Duration { get; }

        ulong TotalBytes { get; set; }

        int TotalItems { get; }

        int CompletedItems { get; set; }

        int NonCompletedItems { get; set; }

        float CompletionRate { get; }

        float ErrorRate { get; }

        void Add(IDownloadStats other);
    }

    /// <summary>
    /// A store of downloaded content files kept by DependencyKey.
    /// </summary>
    public interface IDependencyCacheManager
    {
        IEnumerable<FileInfo> GetContent(Predicate<DependencyKey> predicate);

        DependencyKey GetContentByName(string name);

        void Remove(DependencyKey key);
    }

    /// <summary>
    /// The game's helper for the content a game depends on.
    /// </summary>
    public interface IDependencyHelper
    {
    }

    public interface IRalteroManifest<T>
    {
        string AppId { get; }

        Version AppVersion { get; }

        IEnumerable<T> Games { get; }

        T this[string gameId] { get; }
    }

    public interface IGameTitle
    {
        string Name { get; }
    }

    public enum GameState
    {
        NeedsDownload,
        Ready
    }
}
