/*
 * Gives audit items an identity by name. Two items are equal when their runtime types match and
 * their names match ignoring case by ordinal rules, and an item also equals a matching string.
 * Sorting compares names with invariant-culture, case-insensitive rules. Every Equals overload
 * routes through the overloaded operators, so changing those operators changes all equality paths.
 */
using System;

namespace Raltero.Utils.Audit
{
    /// <summary>
    /// Base implementation for items that want to be identified by a unique string.
    /// </summary>
    [Serializable]
    public class NamedAuditItem : IEquatable<string>, IComparable<string>, IEquatable<NamedAuditItem>, IComparable<NamedAuditItem>, IComparable
    {
        /// <summary>
        /// Protected, so only derived types create instances; the name goes through
        /// Validation.CheckString first.
        /// </summary>
        protected NamedAuditItem(string name)
        {
            Validation.CheckString(name, "name");
            Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        public static implicit operator string(NamedAuditItem auditItem)
        {
            return auditItem.ToString();
        }

        #region Equality Checks

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Lowercasing gives names that differ only in case, such as "Login" and "LOGIN", the
            // same hash, in step with the case-insensitive equality.
            return this.Name.ToLower().GetHashCode();
        }

        public static bool operator ==(NamedAuditItem namedAuditItem1, NamedAuditItem namedAuditItem2)
        {
            // Two nulls are equal; a null against an item is not.
            if (ReferenceEquals(namedAuditItem1, null) || ReferenceEquals(namedAuditItem2, null))
            { return ReferenceEquals(namedAuditItem1, namedAuditItem2); }

            // Items of different derived types are never equal, even with the same name.
            if (namedAuditItem1.GetType() != namedAuditItem2.GetType()) { return false; }

            return String.Compare(namedAuditItem1.Name, namedAuditItem2.Name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool operator !=(NamedAuditItem namedAuditItem1, NamedAuditItem namedAuditItem2)
        {
            return !(namedAuditItem1 == namedAuditItem2);
        }

        public static bool operator ==(NamedAuditItem namedAuditItem, string str)
        {
            // Unlike the item-to-item operator, a null on either side gives false, even when both
            // sides are null.
            if (ReferenceEquals(namedAuditItem, null) || ReferenceEquals(str, null))
            { return false; }

            return String.Compare(namedAuditItem.Name, str, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool operator !=(NamedAuditItem namedAuditItem, string str)
        {
            return !(namedAuditItem == str);
        }

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(obj, null))
            { return 1; }

            var str = obj as String;
            if (str != null) { return CompareTo(str); }
            // An object that is neither a string nor an item becomes null here and therefore
            // compares as greater, returning 1.
            return CompareTo(obj as NamedAuditItem);
        }

        public override bool Equals(object obj)
        {
            var namedAuditItem = obj as NamedAuditItem;
            // This uses the overloaded != operator, which is true for any non-null item.
            if (namedAuditItem != (NamedAuditItem)null) { return this == (namedAuditItem); }

            var str = obj as String;
            if (str == null) { return false; }
            return this == str;
        }

        public bool Equals(string other)
        {
            return this == other;
        }

        public bool Equals(NamedAuditItem other)
        {
            return this == other;
        }

        public int CompareTo(string other)
        {
            // Ordering uses invariant-culture rules while equality uses ordinal ones, so a zero
            // here and a true from Equals need not agree for every string.
            return String.Compare(this.Name, other, StringComparison.InvariantCultureIgnoreCase);
        }

        public int CompareTo(NamedAuditItem other)
        {
            if (other == (NamedAuditItem)null) { return 1; }
            return String.Compare(this.Name, other.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
