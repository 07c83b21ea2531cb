/*
 * Event arguments for property changes: one class stores a single value through a private
 * setter-only property, and the other exposes a property key with its new value as read-only
 * properties.
 */
using System;

namespace Raltero.Utils.Events
{
	public class PropertyChangedEventArgs<T> : EventArgs
	{
		private T propertyValue;

		public PropertyChangedEventArgs(T property)
		{
			this.Property = property;
		}

		private T Property { set { propertyValue = value; } }
	}

	public class PropertyValueChangedEventArgs<TKeyType, TValueType> : EventArgs
	{
		public PropertyValueChangedEventArgs(TKeyType property, TValueType propertyValue)
		{
			this.Property = property;
			this.Value = propertyValue;
		}

		public TKeyType Property { get; private set; }
		public TValueType Value { get; private set; }
	}
}
