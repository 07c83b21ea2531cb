/*
 * Gives a dependency a name and version with value equality, so that instances can serve as
 * dictionary keys in the cache. Equals, both operators and GetHashCode all agree on the same rule.
 */
namespace Raltero.SideLoading
{
    #region Using Directives

    using System;
    using Raltero.Utils;

    #endregion

    /// <summary>
    /// Identifies a cached dependency by its name and version.
    /// </summary>
    public class DependencyKey : IEquatable<DependencyKey>
    {
        /// <summary>
        /// Both arguments are validated before they are stored. The setters are private, so a key's
        /// hash cannot change while it sits in a dictionary.
        /// </summary>
        public DependencyKey(string name, Version version)
        {
            Validation.CheckString(name, "name");
            Validation.CheckNotNull(version, "version");

            Name = name;
            Version = version;
        }

        /// <summary>
        /// The reference check comes first, so two nulls compare equal. A single null compares
        /// unequal without any property being read.
        /// </summary>
        public static bool operator ==(DependencyKey key1, DependencyKey key2)
        {
            if (ReferenceEquals(key1, key2))
            {
                return true;
            }

            if (ReferenceEquals(key1, null) || ReferenceEquals(key2, null))
            {
                return false;
            }

            // Names are compared ignoring case, so "Core" and "core" with the same version are
            // equal.
            return string.Compare(key1.Name, key2.Name, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                key1.Version == key2.Version;
        }

        public static bool operator !=(DependencyKey key1, DependencyKey key2)
        {
            return !(key1 == key2);
        }

        public string Name { get; private set; }

        public Version Version { get; private set; }

        /// <summary>
        /// Any object that is not a DependencyKey becomes null through "as", so the result is
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this == obj as DependencyKey;
        }

        /// <summary>
        /// Hashing the ToString text while ignoring case keeps hashes consistent with ==, so "Core"
        /// 1.0 and "core" 1.0 hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(ToString());
        }

        public override string ToString()
        {
            return string.Format("Name={0}, Version={1}", Name, Version);
        }

        public bool Equals(DependencyKey other)
        {
            return this == other;
        }
    }
}
