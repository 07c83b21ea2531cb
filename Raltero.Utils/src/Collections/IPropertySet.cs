using System;
using System.Collections.Generic;
using Raltero.Utils.Events;

namespace Raltero.Utils.Collections
{
	/// <summary>
	/// A keyed set of properties that tracks whether it has unsaved changes.
	/// </summary>
	public interface IPropertySet<TKeyType, TItemType> : IEnumerable<KeyValuePair<TKeyType, TItemType>>
	{
		bool IsDirty { get; set; }

		TItemType this[TKeyType key] { set; }

		bool ContainsKey(TKeyType key);

		bool TryGetProperty(TKeyType key, out TItemType value);

		TItemTypeAs GetProperty<TItemTypeAs>(TKeyType key, TItemTypeAs defaultValue);

		void Remove(TKeyType key);

		event EventHandler<ItemChangeEventArgs<TKeyType, TItemType>> ItemChanged;
	}

	/// <summary>
	/// Settings kept in a file between sessions.
	/// </summary>
	public interface ICachedSettings : IPropertySet<string, object>
	{
		string Path { get; }

		void Commit();
	}
}
