/*
 * Event arguments that record a change type, the new item and the previous item, with a subclass
 * that adds a key. The constructors set every value once, through protected setter-only properties
 * that store into private fields.
 */
using System;

namespace Raltero.Utils.Events
{
	/// <summary>
	/// The keyed subclass does not carry this attribute, because SerializableAttribute is not
	/// inherited.
	/// </summary>
	[Serializable]
	public class ItemChangeEventArgs<TItemType> : EventArgs
	{
		private ItemChangeEventType changeType;
		private TItemType newItem;
		private TItemType previousItem;

		public ItemChangeEventArgs(ItemChangeEventType itemChangeEventType, TItemType item, TItemType oldItem)
		{
			this.ItemChangeEventType = itemChangeEventType;
			this.Item = item;
			this.OldItem = oldItem;
		}

		protected ItemChangeEventType ItemChangeEventType { set { changeType = value; } }
		protected TItemType Item { set { newItem = value; } }
		protected TItemType OldItem { set { previousItem = value; } }
	}

	public class ItemChangeEventArgs<TKeyType, TItemType> : ItemChangeEventArgs<TItemType>
	{
		private TKeyType keyValue;

		public ItemChangeEventArgs(ItemChangeEventType itemChangeEventType, TKeyType key, TItemType item, TItemType oldItem)
			: base(itemChangeEventType, item, oldItem)
		{
			this.Key = key;
		}

		protected TKeyType Key { set { keyValue = value; } }
	}
}
