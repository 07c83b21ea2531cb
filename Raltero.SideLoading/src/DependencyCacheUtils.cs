/*
 * Deletes cached dependencies whose keys are absent from a given list. Every cached file is mapped
 * back to its key by name, then keys missing from the list are collected and removed in a final
 * pass.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Raltero.SideLoading {

  public static class DependencyCacheUtils {

    /// <summary>
    /// Removes the files in cache not in list.
    /// </summary>
    /// <param name='assetCache'>
    /// Asset cache.
    /// </param>
    /// <param name='fileKeyList'>
    /// File key list.
    /// </param>
    public static void RemoveFilesInCacheNotInList(IDependencyCacheManager assetCache, IList<DependencyKey> fileKeyList) {
      
      IEnumerable<FileInfo> fileInfoList = assetCache.GetContent(null);
      IList<DependencyKey> dependencyKeyList = new List<DependencyKey>();
      
      foreach (FileInfo fileInfo in fileInfoList) {
        DependencyKey dependencyKey = assetCache.GetContentByName(fileInfo.Name);
        // Cached files with no matching key are never removed.
        if (dependencyKey != null) {
          dependencyKeyList.Add(dependencyKey);
        }
      }
      
      IList<DependencyKey> deletionList = new List<DependencyKey>();
      foreach (DependencyKey dependencyKey in dependencyKeyList) {
        // Membership uses the default equality for DependencyKey.
        if (!fileKeyList.Contains(dependencyKey)) {
          deletionList.Add(dependencyKey);
        }
      }
      
      // Removal happens only after both scans finish.
      foreach (DependencyKey dependencyKey in deletionList) {
        assetCache.Remove(dependencyKey);
      }
    }
  }
}
