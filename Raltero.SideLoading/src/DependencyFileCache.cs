namespace Raltero.SideLoading
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using Raltero.Utils;

    #endregion

    /// <summary>
    /// Implementation of <see cref="IDependencyCacheManager"/> that uses the file system.
    /// </summary>
    public class DependencyFileCache : IDependencyCacheManager
    {
        /// <summary>
        /// A cached item is stored as a file named after the key's Name, beside an empty marker
        /// file "Name-Version.key" that records which version is held.
        /// </summary>
        public const string CacheKeyExtension = ".key";
        private const char VersionSeparator = '-';
        public const string TempFileExtension = ".tmp";
        public const string DeleteFileExtension = ".delete";
        /// <summary>
        /// Maps each key to the cached file; at most one entry per name is intended, which Add
        /// enforces by removing a same-named entry first.
        /// </summary>
        private RalteroConcurrentDictionary<DependencyKey, FileInfo> cache;

        /// <summary>
        /// Creates an instance of DependencyFileCache with the directory where items will be cached.
        /// </summary>
        /// <param name="cachePath">
        /// The directory (on the local file system) where items 
        /// will be cached/maintained.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// When cacheDirectory is null.
        /// </exception>
        public DependencyFileCache(string cachePath)
        {
            Validation.CheckString(cachePath, "cachePath");
            CachePath = cachePath;

            // An existing directory is scanned so items cached by an earlier run are picked up and
            // leftovers removed; a new one starts empty.
            if (Directory.Exists(cachePath))
            {
                Scan();
            }
            else
            {
                Directory.CreateDirectory(cachePath);
            }
        }

        /// <summary>
        /// Returns the file name corresponding to the specified <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key whose file name is wanted.</param>
        /// <returns></returns>
        public static string GetKeyFileName(DependencyKey key)
        {
            // Example: name "core" with version 1.2.0 gives "core-1.2.0.key". Scan splits on the
            // last separator, so a hyphen inside the name still parses back correctly.
            return string.Format("{0}{1}{2}{3}", key.Name, VersionSeparator, key.Version, CacheKeyExtension);
        }

        /// <summary>
        /// The full path to this cache instance.
        /// </summary>
        public string CachePath { get; private set; }

        /// <summary>
        /// Returns the path of the specified file within the cache directory, making sure it does not resolve outside of it.
        /// </summary>
        private string GetCacheFilePath(string fileName)
        {
            // The combined path is resolved and must start with the cache directory plus a
            // trailing separator, so names such as "..\x" are rejected. The separator also stops a
            // sibling like "cache2" matching "cache".
            string path = Path.Combine(CachePath, fileName);
            string basePath = Path.GetFullPath(CachePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // The comparison ignores case, so a path differing from the cache directory only by
            // case is accepted.
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The name must refer to a file within the cache directory.", "fileName");
            }

            return path;
        }

        /// <summary>
        /// Deletion failures are swallowed; cleanup is best effort and must not abort the caller.
        /// </summary>
        private void DeleteQuietly(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch
            {
                // Ignore.
            }
        }

        private RalteroConcurrentDictionary<DependencyKey, FileInfo> Cache
        {
            get
            {
                if (cache == null)
                {
                    // Double-checked creation so concurrent first callers share one dictionary.
                    lock (this)
                    {
                        if (cache == null)
                        {
                            cache = new RalteroConcurrentDictionary<DependencyKey, FileInfo>();
                        }
                    }
                }

                return cache;
            }
        }

        /// <summary>
        /// Ensures that the specified file item replaces the one contained in the cache, 
        /// including any cache related lock files. Assumes the corresponding item is locked in the cache.
        /// </summary>
        private void ForceMove(string name, FileInfo fileInfo)
        {
            string destPath = GetCacheFilePath(name);
            string toDeletePath = destPath + DeleteFileExtension;

			// Clear out the destination file, if it exists.
            if (File.Exists(destPath))
            {
                // Clears a leftover ".delete" from an earlier interrupted move, since File.Move
                // fails when the target exists.
                DeleteQuietly(toDeletePath);
                File.Move(destPath, toDeletePath);
            }

            try
            {
                File.Move(fileInfo.FullName, destPath);
                DeleteQuietly(toDeletePath);
            }
            catch (Exception)
            {
                // If there was a problem, and the original file is there, put it back and rethrow.
                // Otherwise, leave it be, it is beyond our control.
                if (File.Exists(toDeletePath))
                {
                    try
                    {
                        // Best-effort restore of the previous file; the original exception is
                        // rethrown either way.
                        File.Move(toDeletePath, destPath);
                    }
                    catch (Exception)
                    {
                        // Ignore.
                    }
                }

                throw;
            }
        }

        private string GetKeyFilePath(DependencyKey key)
        {
            return GetCacheFilePath(GetKeyFileName(key));
        }

        private void CreateKeyFile(DependencyKey key)
        {
            string keyPath = GetKeyFilePath(key);
            if (!File.Exists(keyPath))
            {
                File.Create(keyPath).Close();
            }
        }

        /// <summary>
        /// Caches & marks as locked the specified dependency. Assumes there is no existing one already.
        /// </summary>
        private void CacheDependency(DependencyKey key, FileInfo fileInfo)
        {
            // The key file is written before the content is moved, so a crash in between leaves a
            // key without content, which Scan deletes, rather than content with no key.
            CreateKeyFile(key);
            ForceMove(key.Name, fileInfo);
            // Stores a fresh FileInfo for the destination, because the passed-in one still refers
            // to the source location.
            Cache[key] = new FileInfo(GetCacheFilePath(key.Name));
        }

        /// <summary>
        /// Scans our directory, doing some housekeeping and loading up our currently existing cache content.
        /// </summary>
        private void Scan()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(CachePath);

            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if (fileInfo.Extension == CacheKeyExtension)
                {
                    string keyFileName = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    // The last separator is used so names that contain hyphens stay intact.
                    int indexOfLastHyphen = keyFileName.LastIndexOf(VersionSeparator);

                    // A name must precede the last separator.
                    if (indexOfLastHyphen > 0)
                    {
                        Version version;
                        try
                        {
                            // A version part that System.Version cannot parse, e.g.
                            // "core-abc.key", makes the key file be deleted and skipped.
                            version = new Version(keyFileName.Substring(indexOfLastHyphen + 1));
                        }
                        catch (Exception)
                        {
                            DeleteQuietly(fileInfo.FullName);
                            continue;
                        }

                        string name = keyFileName.Substring(0, indexOfLastHyphen);
                        string cacheFilePath = Path.Combine(CachePath, name);
                        // A key whose content file is gone is discarded, so the dictionary only
                        // holds entries backed by a file.
                        if (File.Exists(cacheFilePath))
                        {
                            // Add throws on a duplicate key. Two key files for the same name but
                            // different versions both load, since the versions make the keys
                            // differ.
                            Cache.Add(new DependencyKey(name, version), new FileInfo(cacheFilePath));
                        }
                        
                        else
                        {
                            DeleteQuietly(fileInfo.FullName);
                        }

                    } 

                    // Remove bad .key files (with no name)
                    else
                    {
                        // Handles ".key" files with no separator, or one at index 0, i.e. an empty
                        // name.
                        DeleteQuietly(fileInfo.FullName);
                    }
                } else if (fileInfo.Extension == TempFileExtension)
                {
                    // Remove temporary files that were not removed by 
                    // an application that died unexpectedly.
                    DeleteQuietly(fileInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Returns the active <see cref="DependencyKey" /> existing in the cache, or null.
        /// This presumes the item is locked in the cache.
        /// </summary>
        private DependencyKey GetActiveKey(DependencyKey key)
        {
            // Search for the key.
            // There should be only 1 entry in the pair for any given name value.
            Func<DependencyKey, bool> predicate = lambdaKey => string.Compare(lambdaKey.Name, key.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
            // Matches by name only, ignoring version, to find whichever version of that name is
            // currently held.
            var result = Cache.ReturnMatchedKeyOrNull(predicate);

            // Found.
            if (result != null)
            {
                return (DependencyKey)result;
            }

            // No existing one found.
            return null;
        }

        #region IDependencyCacheManager Members

        /// <summary>
        /// Removes the specified <paramref name="key"/> from the cache.
        /// </summary>
        /// <remarks>Removing a non-existent key is a no-op.</remarks>
        /// <exception cref="ArgumentNullException">
        /// When key is null.
        /// </exception>
        public void Remove(DependencyKey key)
        {
            Validation.CheckNotNull(key, "key");

            // Files are only touched when the key was present, so removing an unknown key leaves
            // the disk alone.
            if (Cache.Remove(key))
            {
                // Attempt to clean up whatever directories we might have set up.
                DeleteQuietly(GetKeyFilePath(key));
                // The content file is shared by name, so this deletes whatever version is on disk
                // for that name.
                DeleteQuietly(GetCacheFilePath(key.Name));
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        /// <remarks>
        /// Cleanup of all stray items may or may not happen at this time.
        /// If not, then startup cleanup would/should be involved in an implementation of this.
        /// </remarks>
        public void Clear()
        {
            // Keys are copied first because Remove changes the dictionary during the loop.
            IList<DependencyKey> keys = new List<DependencyKey>(Cache.Keys);
            foreach (DependencyKey key in keys)
            {
                Remove(key);
            }
        }

        /// <summary>
        /// Adds the specified file with an associated <paramref name="key"/>.
        /// </summary>
        /// <remarks>
        /// If the item already exists in the cache, its file is replaced by the specified one.
        /// If an existing item with the same name exists, it will be removed before the addition.
        /// </remarks>
        /// <exception cref="ArgumentNullException">When <paramref name="key"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="fileInfo"/> is null.</exception>
        /// <exception cref="ArgumentException">When the file does not exist.</exception>
        public void Add(DependencyKey key, FileInfo fileInfo)
        {
            Validation.CheckNotNull(key, "key");
            Validation.CheckExists(fileInfo, "fileInfo");

            // Same name and version already held: only the file is swapped; the key file and the
            // entry stay.
            if (Cache.ContainsKey(key))
            {
                ForceMove(key.Name, fileInfo);
                return;
            }

            DependencyKey existingKey = GetActiveKey(key);
            if (existingKey != null)
            {
                // Remove any previous assets with same name but different tuples, to make room for the new one.
                this.Remove(existingKey);
            }

            // A different version of the same name was removed above, so the name's file slot and
            // key are free.
            CacheDependency(key, fileInfo);
        }

        /// <summary>
        /// Returns <b>true</b> if the specified key is locked in the cache, <b>false</b> otherwise.
        /// </summary>
        /// <exception cref="ArgumentNullException">When <paramref name="key"/> is null.</exception>
        public bool Contains(DependencyKey key)
        {
            Validation.CheckNotNull(key, "key");
            return Cache.ContainsKey(key);
        }

        /// <summary>
        /// Returns all locked files in the cache that match the provided <paramref name="predicate"/> if it is provided.
        /// </summary>
        public IEnumerable<FileInfo> GetContent(Predicate<DependencyKey> predicate)
        {
            IList<FileInfo> result = new List<FileInfo>();

            // Build a filtered set of the keys we want to build up a value list from.
            IList<DependencyKey> keysToAddInfoFor = new List<DependencyKey>();

            // Keys are collected first and values fetched afterwards, so the predicate runs
            // without reading values during the key walk. A key removed between the two steps
            // gives a null value and is skipped.
            Action<DependencyKey> action = key =>
            {
                if (predicate == null || predicate(key))
                {
                    keysToAddInfoFor.Add(key);
                }
            };
            Cache.ExecuteOnKeys(action);

            // Now build up the result values.
            FileInfo fileInfo;
            foreach (DependencyKey key in keysToAddInfoFor)
            {

                Cache.TryGetValue(key, out fileInfo);
                if (fileInfo != null)
                {
                    result.Add(fileInfo);
                }

            }

            return result;
        }

        /// <summary>
        /// Returns the content item cached in the dependency cache, keyed by the <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the content item to retrieve.</param>
        /// <returns></returns>
        public DependencyKey GetContentByName(string name)
        {
            // The version is a placeholder; GetActiveKey compares names only.
            return GetActiveKey(new DependencyKey(name, new Version()));
        }

        /// <summary>
        /// Retrieves a file in the cache referenced by a <paramref name="key"/>.
        /// </summary>
        public FileInfo this[DependencyKey key]
        {
            get
            {
                FileInfo fileInfo;
                // Returns null for a missing key instead of throwing.
                Cache.TryGetValue(key, out fileInfo);
                return fileInfo;
            }
        }

        #endregion
    }
}
