/*
 * Event arguments carrying one value, fixed at construction by a private setter.
 */
using System;

namespace Raltero.Utils.Events
{
	public class ValueChangedEventArgs<T> : EventArgs
	{

		public ValueChangedEventArgs(T value)
		{
			this.Value = value;
		}

		public T Value { get; private set; }
	}
}
