/*
 * Gives a property the JSON key that encoding uses in place of its name.
 */
using System;

namespace Raltero.Utils.Json
{
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonAsKeyAttribute : Attribute
	{
		public JsonAsKeyAttribute(string key)
		{
			Validation.CheckString(key, "key");
			this.Key = key;
		}

		public string Key { get; private set; }
	}
}
