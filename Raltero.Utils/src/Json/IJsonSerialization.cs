using System;
using System.Collections.Generic;

namespace Raltero.Utils.Json
{
	/// <summary>
	/// An object that writes itself to, and reads itself from, a JSON dictionary.
	/// </summary>
	public interface IJsonSerialization
	{
		Dictionary<string, object> Serialize();

		void Deserialize(Dictionary<string, object> data);
	}

	/// <summary>
	/// The property is written as its ToString text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class JsonEncodeAsStringAttribute : Attribute
	{
	}
}
