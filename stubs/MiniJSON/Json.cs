// Stand-in for the MiniJSON file the game ships beside the SDK (MiniJSON.Json.Serialize/Deserialize).
// It hands the work on to System.Text.Json. Objects come back as Dictionary<string, object>,
// arrays as List<object>, whole numbers as long, other numbers as double, then string, bool and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses JSON text; returns null for null, empty or malformed text.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json)) { return null; }
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return ToValue(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes dictionaries as objects, other enumerables as arrays, numbers and bools as
		/// themselves, and anything else as its ToString text.
		/// </summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static object ToValue(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dictionary[property.Name] = ToValue(property.Value);
					}
					return dictionary;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToValue(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole)) { return whole; }
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		private static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null) { writer.WriteNullValue(); }
			else if (value is string || value is char || value is Enum) { writer.WriteStringValue(value.ToString()); }
			else if (value is bool) { writer.WriteBooleanValue((bool)value); }
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float || value is double || value is decimal)
			{
				double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(number) || double.IsInfinity(number)) { writer.WriteStringValue(number.ToString(CultureInfo.InvariantCulture)); }
				else if (value is decimal) { writer.WriteNumberValue((decimal)value); }
				else { writer.WriteNumberValue(number); }
			}
			else if (value is ulong) { writer.WriteNumberValue((ulong)value); }
			else if (value is IConvertible && value.GetType().IsPrimitive) { writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); }
			else { writer.WriteStringValue(value.ToString()); }
		}
	}
}
