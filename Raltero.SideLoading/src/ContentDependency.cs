using System;
using Raltero.Utils;

namespace Raltero.SideLoading
{
    [Serializable]
    public class ContentDependency
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentDependency"/> class.
        /// </summary>
        /// <param name='name'>
        /// The name of the content dependency, for searching on this Dependency via the Registry.
        /// <br>May not be null or empty.</br>
        /// </param>
        /// <param name='description'>
        /// Description of the content - human readable, used for general informational purposes.
        /// </param>
        /// <param name='fileType'>
        /// The type of this file. Should be a value in DependencyTypes.
        /// </param>
        /// <param name='required'>
        /// If <c>true</c>, this file will be loaded upon startup of the application
        /// to ensure availability to requesting items, and is required for the application to run.
        /// <br>If <c>false</c>, this file's availability will be checked at the time
        /// of its requesting, and the clients should handle the request gracefully.</br>
        /// </param>
        /// <param name='contentPath'>
        /// The path where the file that the client downloads sits, relative to wherever
        /// the clients are storing this dependency.
        /// </param>
        /// <param name='targetPath'>
        /// The path this file will end up on the client.
        /// </param>
        /// <param name='md5Hash'>
        /// The MD5 Hash computed from the file on the client. Used to ensure the file put down
        /// is an exact copy of the original.
        /// </param>
        /// <param name='size'>
        /// The file size of this file when copied to the client.
        /// </param>
        /// <param name='activeVersion'>
        /// The version the client should aim to get. If this version is not available, they should
        /// attempt to fetch the minimum version. If this version is present, and we're an optional
        /// dependency, this signals that we should extract this version on top of the minimum version.
        /// </param>
        /// <param name='minimumVersion'>
        /// The minimum version the client should have, should be <= the active version. This signals
        /// to the client that if they don't have this version at the time of request, they should look
        /// for this one instead, and kick off a download of the active version. If we hit a URL with this version
        /// we know it already exists.
        /// </param>
        /// <param name='startDate'>
        /// The time at which this optional dependency becomes active.
        /// </param>
        /// <param name='endDate'>
        /// The time at which this optional dependency expires.
        /// </param>
        public ContentDependency(string name, string description, string fileType,
                                 bool required, string contentPath, string targetPath, string md5Hash,
                                 ulong size, Version activeVersion, Version minimumVersion, DateTime startDate,
                                 DateTime endDate)
        {

            // Only these fields are validated here, so a null minimumVersion is accepted and size
            // is not checked.
            Validation.CheckString(name, "name");
            Validation.CheckString(contentPath, "contentPath");
            Validation.CheckString(fileType, "fileType");
            Validation.CheckString(description, "description");
            Validation.CheckString(targetPath, "targetPath");
            Validation.CheckString(md5Hash, "md5Hash");
            Validation.CheckNotNull(activeVersion, "activeVersion");
            Validation.CheckDates(startDate, endDate, "startDate");

            Name = name;
            FileType = fileType;
            Description = description;
            IsRequired = required;
            TargetPath = targetPath;
            ContentPath = contentPath;
            MD5Hash = md5Hash;
            Size = size;
            StartDate = startDate;
            EndDate = endDate;
            ActiveVersion = activeVersion;

            // The range check runs after the other fields are assigned, so an exception here still
            // aborts construction and no half-built instance escapes to the caller.
            if (minimumVersion != null && minimumVersion > activeVersion)
            {
                throw new ArgumentException("minimumVersion must be <= activeVersion", "minimumVersion");    
            }

            // A missing minimum version falls back to the active version, so MinimumVersion is
            // never null after construction. For example, active 2.1 with null minimum gives
            // minimum 2.1.
            MinimumVersion = minimumVersion ?? activeVersion;
        }

        public string Name { get; private set; }
        public string ContentPath { get; private set; }
        /// <summary>
        /// FileType and Description are stored but private, so nothing outside this class can read
        /// them.
        /// </summary>
        private string FileType { set; get; }
        private string Description { set; get; }
        public string TargetPath { get; private set; }
        public string MD5Hash { get; private set; }
        public ulong Size { get; private set; }
        public Version ActiveVersion { get; private set; }
        public Version MinimumVersion { get; private set;  }

        /// <summary>
        /// True if this file is required to be downloaded upon startup, or false if it is
        /// downloaded during playtime. If false, clients should handle gracefully the cases where they
        /// request an optional dependency before/after the specified times.
        /// </summary>
        /// <value><c>true</c> if this instance is required; otherwise, <c>false</c>.</value>
        public bool IsRequired { get; private set; }

        /// <summary>
        /// True if this file is optional, and optional only, use this if this file is just upgrading
        /// functionality of the game rather than providing necessary base. This means that
        /// every client will have the file after a given time, but before then every client will
        /// predictably not have the file, or if they do they will not have the correct version.
        /// </summary>
        /// <value><c>true</c> if this instance is optional; otherwise, <c>false</c>.</value>
        public bool IsOptional
        {
            // Derived from IsRequired rather than stored, so the two flags can never disagree.
            get { return !IsRequired; }
        }


        /// <summary>
        /// Provides the composite key to find this content dependency on the client
        /// when handling a request.
        /// </summary>
        /// <value>The dependency key.</value>
        public DependencyKey DependencyKey
        {
            // The key pairs the target path with the active version, not the minimum one. Two
            // dependencies on the same path with different active versions therefore get different
            // keys.
            get { return new DependencyKey(TargetPath, ActiveVersion); }
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        /// <summary>
        /// If the content is optional, this indicates if the dependency is active or not.
        /// if content is required, this will always be true.
        /// </summary>
        public bool IsActive
        {
            // The window is half-open, starting at StartDate inclusive and ending at EndDate
            // exclusive. With a start of 10:00 and an end of 12:00, the dependency is active at
            // 10:00 and inactive at exactly 12:00. The comparison is against UtcNow, so the dates
            // are expected to be in UTC.
            get { 
                // UtcNow is read twice, so a call made right at a boundary compares two slightly
                // different instants.
                return IsRequired || (DateTime.UtcNow >= StartDate && DateTime.UtcNow < EndDate);
            }
        }
        
        /// <summary>
        /// If the content is optional, this indicates if the dependency is expired or not.
        /// if content is required, this will always be false.
        /// </summary>
        public bool IsExpired
        {
            // An optional item that has not started yet is neither active nor expired. IsExpired
            // becomes true at the same instant IsActive becomes false at the end.
            get { 
                return IsOptional && DateTime.UtcNow >= EndDate;
            }
        }
    }
}
