using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Utils.Events;

namespace Raltero.Utils.Collections
{
    /// <summary>
    /// Provides common support for basic property sets that preserve dirty-state
    /// and provide common get routines.
    /// </summary>
    /// <typeparam name="TKeyType">The type of the key type.</typeparam>
    /// <typeparam name="TItemType">The type of the item type.</typeparam>
    [Serializable]
    public class PropertySet<TKeyType, TItemType> : IEnumerable<KeyValuePair<TKeyType, TItemType>>, IPropertySet<TKeyType, TItemType>
    {
        #region Fields

        private EventHandler<ItemChangeEventArgs<TKeyType, TItemType>> itemChangedListeners;
        private Dictionary<TKeyType, TItemType> properties;
        private bool isDirty;
        private EventHandler<PropertyChangedEventArgs<bool>> dirtyChangedListeners;

        #endregion

        #region Constructors

        protected PropertySet() { }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets the properties as a dictionary.
        /// Or sets them.
        /// </summary>
        /// <value>The properties.</value>
        protected Dictionary<TKeyType, TItemType> Properties
        {
            // Created lazily under a lock, so concurrent first reads share one dictionary.
            get { lock (this) { if (this.properties == null) { this.properties = new Dictionary<TKeyType, TItemType>(); } return properties; } }
            // The given dictionary is used directly. Swapping it raises no ItemChanged and leaves
            // IsDirty unchanged.
            set { Validation.CheckNotNull(value, "value"); this.properties = value; }
        }



        #endregion

        #region HelperMethods

        /// <summary>
        /// Removes the specified item from the set
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual void Remove(TKeyType key)
        {
            // A missing key is a no-op: the set is not marked dirty and no event is raised.
            if (Properties.ContainsKey(key))
            {
                TItemType oldValue = Properties[key];
                Properties.Remove(key);

                // Dirty is set before the event, so handlers already see IsDirty true, and under
                // AutoCommit the file is already written.
                IsDirty = true;
                // Removed events carry default(TItemType) as the new item and the removed value as
                // the old one.
                OnItemChange(ItemChangeEventType.Removed, key, default(TItemType), oldValue);
            }
        }

        private void OnItemChange(ItemChangeEventType changeType, TKeyType key, TItemType item, TItemType oldItem)
        {
            // Handlers run on the caller's thread. An exception from one reaches the caller after
            // the change is already applied.
            if (this.itemChangedListeners != null)
            { this.itemChangedListeners(this, new ItemChangeEventArgs<TKeyType, TItemType>(changeType, key, item, oldItem)); }
        }

        protected virtual void OnDirtyChanged(bool value)
        {
            if (dirtyChangedListeners != null)
            { EventHelpers.FireEvent(dirtyChangedListeners, this, new PropertyChangedEventArgs<bool>(value)); }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get { return this.isDirty; }
            set
            {
                // Only real transitions notify. Setting true twice fires OnDirtyChanged once.
                if (isDirty == value) { return; }
                this.isDirty = value;
                this.OnDirtyChanged(isDirty);
            }
        }

        /// <summary>
        /// Sets the <see cref="Object"/> with the specified key.
        /// </summary>
        /// <value></value>
        public virtual TItemType this[TKeyType key]
        {
            // Write-only; read with TryGetProperty or GetProperty. Setting an equal value still
            // raises Updated and marks the set dirty.
            set
            {
                TItemType oldValue = default(TItemType);
                ItemChangeEventType changeType = ItemChangeEventType.Added;
                if (Properties.ContainsKey(key))
                {
                    oldValue = Properties[key];
                    changeType = ItemChangeEventType.Updated;
                }
                Properties[key] = value;

                IsDirty = true;
                OnItemChange(changeType, key, value, oldValue);
            }
        }

        public bool ContainsKey(TKeyType key)
        {
            return Properties.ContainsKey(key);
        }

        /// <summary>
        /// Tries to get the property with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value to pass back to the caller.</param>
        /// <returns>
        /// False if not the value is not known
        /// </returns>
        public bool TryGetProperty(TKeyType key, out TItemType value)
        {
            return Properties.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets the setting as the specified type.
        /// </summary>
        /// <typeparam name="TItemTypeAs">The type of the item type as.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public TItemTypeAs GetProperty<TItemTypeAs>(TKeyType key, TItemTypeAs defaultValue)
        {
            TItemType itemValue;
            if (!TryGetProperty(key, out itemValue)) { return defaultValue; }
            // The cast through object must match the stored type exactly. A stored long read as
            // int throws InvalidCastException. The default applies only to a missing key.
            return (TItemTypeAs)(object)itemValue;
        }

        /// <summary>
        /// Raised when an item is added/updated/removed from the set
        /// </summary>
        public event EventHandler<ItemChangeEventArgs<TKeyType, TItemType>> ItemChanged
        {
            add { this.itemChangedListeners += value; }
            remove { this.itemChangedListeners -= value; }
        }

        #endregion
        public IEnumerator<KeyValuePair<TKeyType, TItemType>> GetEnumerator()
        {
            // Enumerates the live dictionary, so changing the set meanwhile throws
            // InvalidOperationException.
            return Properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
