/*
 * Marks a property that the encoder leaves out when building its dictionary.
 */
using System;

namespace Raltero.Utils.Json
{
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute
	{
		public JsonIgnoreAttribute()
		{
		}
	}
}
