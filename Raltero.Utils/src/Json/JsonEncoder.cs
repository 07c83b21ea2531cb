/*
 * Converts between objects and JSON text through MiniJSON, whose parsed objects are
 * Dictionary<string, object> trees. Deserialize<T> builds a typed object from such a dictionary by
 * trying a static JsonDeserialize method, then a dictionary constructor, then a parameterless
 * constructor followed by IJsonSerialization.Deserialize. SerializeProperties flattens public
 * properties, storing DateTime and TimeSpan as ticks and enums as ints, which the Decode helpers
 * read back. FormatJson renders a dictionary as indented text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace Raltero.Utils.Json
{
	public static class JsonEncoder
	{
		/// <summary>
		/// An IJsonSerialization object is replaced by what its Serialize returns; any other
		/// object, or a null result, passes through unchanged.
		/// </summary>
		public static object JsonEncode(object toBeSerialized)
		{
			if (toBeSerialized == null)
			{
				return null;
			}

			object encodedValue = null;			
			IJsonSerialization jsonEncode = toBeSerialized as IJsonSerialization;

			if (jsonEncode != null)
			{
				encodedValue = jsonEncode.Serialize();
			}

			return encodedValue ?? toBeSerialized;
		}
		
		public static string Serialize(object toBeSerialized)
		{
			return MiniJSON.Json.Serialize(toBeSerialized);
		}

		public static void SerializeToFile(object toBeSerialized, string filePath)
		{
			string toBeSaved = Serialize(toBeSerialized);

			// The false argument overwrites the file, and the finally block closes the writer even
			// when writing throws.
			StreamWriter writer = new StreamWriter(filePath, false);

			try
			{
				writer.Write(toBeSaved);
			}
			finally
			{
				writer.Close();
			}
		}

		public static Dictionary<string, object> Deserialize(string jsonString)
		{			
			// The as cast yields null when the parsed top-level value is not a Dictionary<string,
			// object>.
			return MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;
		}		

		/// <summary>
		/// A non-generic twin of Deserialize&lt;T&gt; with the same three-step lookup, taking the
		/// target type as an argument.
		/// </summary>
		[System.Obsolete("Use T Deserialize<T>(Dictionary<string,object>)")]
		public static object DeserializeType(Type type, Dictionary<string, object> values)
		{
			Validation.CheckNotNull(type, "type");
			Validation.CheckNotNull(values, "values");

			MethodInfo deserializeMethodInfo = type.GetMethod(
				"JsonDeserialize",
				BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
				null,
				new Type[] { typeof(Dictionary<string, object>) },
				null);

			if (deserializeMethodInfo != null)
			{
				return deserializeMethodInfo.Invoke(null, new object[] { values });
			}

			ConstructorInfo constructorInfo = type.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null,
				new Type[] { typeof(Dictionary<string, object>) },
				null);

			if (constructorInfo != null)
			{
				return constructorInfo.Invoke(new object[] { values });
			}

			if (typeof(IJsonSerialization).IsAssignableFrom(type))
			{
				constructorInfo = type.GetConstructor(
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
					null,
					new Type[0],
					null);

				if (constructorInfo != null)
				{
					IJsonSerialization result = constructorInfo.Invoke(new object[0]) as IJsonSerialization;
					result.Deserialize(values);
					return result;
				}
				else
				{
					throw new ArgumentException(string.Format("Type {0} does not have a default constructor for deserialization", type.FullName));
				}
			}
			else
			{
				throw new ArgumentException(string.Format("Type {0} could not be Json Deserialized", type.FullName));
			}
		}

		public static T Deserialize<T>(Dictionary<string,object> values)
		{
			Validation.CheckNotNull(values, "values");

			Type type = typeof(T);

			// First choice is a static JsonDeserialize(Dictionary<string, object>) of any
			// visibility; its return value is cast to T.
			MethodInfo deserializeMethodInfo = type.GetMethod(
				"JsonDeserialize",
				BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
				null,
				new Type[] { typeof(Dictionary<string, object>) },
				null);

			if (deserializeMethodInfo != null)
			{
				return (T)deserializeMethodInfo.Invoke(null, new object[] { values });
			}

			ConstructorInfo constructorInfo = type.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null,
				new Type[] { typeof(Dictionary<string, object>) },
				null);

			if (constructorInfo != null)
			{
				return (T)constructorInfo.Invoke(new object[] { values });
			}

			// The last choice needs IJsonSerialization and a parameterless constructor, and the
			// object is filled by Deserialize; any other type throws ArgumentException.
			if (typeof(IJsonSerialization).IsAssignableFrom(type))
			{
				constructorInfo = type.GetConstructor(
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
					null,
					new Type[0],
					null);

				if (constructorInfo != null)
				{
					IJsonSerialization result = constructorInfo.Invoke(new object[0]) as IJsonSerialization;
					result.Deserialize(values);
					return (T)(object)result;
				}
				else
				{
					throw new ArgumentException(string.Format("Type {0} does not have a default constructor for deserialization", type.FullName));
				}
			}
			else
			{
				throw new ArgumentException(string.Format("Type {0} could not be Json Deserialized", type.FullName));
			}
		}

		/// <summary>
		/// Keys each property by its name or its JsonAsKey key, and skips JsonIgnore properties and
		/// null values.
		/// </summary>
		private static Dictionary<string, object> SerializeProperties(object toBeSerialized)
		{
			Dictionary<string, object> jsonDictionary = new Dictionary<string, object>();
			PropertyInfo[] properties = toBeSerialized.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

			foreach (PropertyInfo pi in properties)
			{
				if (pi.IsSpecialName || IsIgnored(pi))
				{
					continue;
				}
				
				object value = pi.GetValue(toBeSerialized, null);
				
				if (value != null)
				{
					object[] encodeAsStringAttributes = pi.GetCustomAttributes(typeof(JsonEncodeAsStringAttribute), false);

					// A JsonEncodeAsString property is stored as its ToString text and skips the
					// conversions below.
					if (encodeAsStringAttributes != null && encodeAsStringAttributes.Length > 0)
					{
						jsonDictionary.Add(GetKeyName(pi), value.ToString());
						continue;
					}

					// Ticks and int values are the forms that DecodeDateTime, DecodeTimeSpan and
					// DecodeEnum convert back.
					if (value is DateTime)
					{
						value = ((DateTime)value).Ticks;
					}
					else if (value is TimeSpan)
					{
						value = ((TimeSpan)value).Ticks;
					}
					else if (value.GetType().IsEnum)
					{
						value = (int)value;
					}

					jsonDictionary.Add(GetKeyName(pi), JsonEncoder.JsonEncode(value));
				}
			}
			return jsonDictionary;
		}

		private static bool IsIgnored(PropertyInfo propertyInfo)
		{
			object[] attrs = propertyInfo.GetCustomAttributes(typeof(JsonIgnoreAttribute), true);
			return attrs != null && attrs.Length > 0;
		}

		private static string GetKeyName(PropertyInfo propertyInfo)
		{
			string keyName = propertyInfo.Name;
			object[] attrs = propertyInfo.GetCustomAttributes(typeof(JsonAsKeyAttribute), true);
			if (attrs != null && attrs.Length > 0)
			{
				keyName = ((JsonAsKeyAttribute)attrs[0]).Key;
			}
			return keyName;
		}

		public static DateTime DecodeDateTime(object value)
		{
			// Unboxing needs exactly a boxed long, such as a parsed tick count; any other boxed
			// numeric type throws InvalidCastException.
			return new DateTime((long)value);
		}

		public static TimeSpan DecodeTimeSpan(object value)
		{
			return new TimeSpan((long)value);
		}

		/// <summary>
		/// Convert accepts any convertible number or numeric string, unlike the unboxing above, and
		/// throws OverflowException when the value is out of range.
		/// </summary>
		public static int DecodeInt32(object value)
		{
			return Convert.ToInt32(value);
		}

		public static long DecodeInt64(object value)
		{
			return Convert.ToInt64(value);
		}

		public static float DecodeFloat(object value)
		{
			return Convert.ToSingle(value);
		}

		/// <summary>
		/// A number, as the encoder stores enums, gives the member of that value; a string is
		/// parsed ignoring case.
		/// </summary>
		public static object DecodeEnum(Type enumType, object value)
		{
			if (value.GetType().IsEnum)
			{
				return value;
			}
			if (!(value is string))
			{
				return Enum.ToObject(enumType, value);
			}
			return Enum.Parse(enumType, value as string, true);
		}
			
		public static Dictionary<string, object> ParseFile(string filePath)
		{
			Validation.CheckString(filePath, "filePath");

			// The reader is closed in the finally block; the direct cast throws
			// InvalidCastException when the top level is not an object, whereas Deserialize
			// returns null.
			StreamReader reader = File.OpenText(filePath);
			try
			{
				return (Dictionary<string, object>)MiniJSON.Json.Deserialize(reader.ReadToEnd());
			}
			finally
			{
				reader.Close();
			}
		}

		public static string FormatJson(Dictionary<string, object> jsonData)
		{
			Validation.CheckNotNull(jsonData, "jsonData"); 
			// {0} is the newline and {1} the body, and the doubled braces are literal: {"a":1}
			// becomes "{", newline, four spaces and "a": 1, newline, "}", newline.
			return string.Format("{{{1}{0}}}{0}", Environment.NewLine, FormatJson(jsonData, 4));
		}

		/// <summary>
		/// A null or empty key yields no prefix, which is how list elements are written without a
		/// name.
		/// </summary>
		private static string GetKeyName(string key)
		{
			string keyName = string.Empty;
			if(!string.IsNullOrEmpty(key))
			{
				keyName = string.Format("\"{0}\": ", key);
			}
			return keyName;
		}

		/// <summary>
		/// Nested dictionaries recurse four spaces deeper inside braces, and lists write each
		/// element as an unnamed entry two spaces deeper. Only IList&lt;object&gt; gets the
		/// bracketed layout; other values, including other collections, are serialized inline by
		/// MiniJSON.
		/// </summary>
		private static void AppendItem(KeyValuePair<string, object> kvp, int indentLevel, string indent, StringBuilder sb)
		{
			if (kvp.Value is IDictionary)
			{
				sb.AppendFormat(
					"{0}{1}{{{2}{3}{0}}}",
					indent,
					GetKeyName(kvp.Key),
					FormatJson(kvp.Value as IDictionary, indentLevel + 4),
					Environment.NewLine);
			}
			else if (kvp.Value is  IList<object> )
			{
				sb.AppendFormat("{0}{1}[", indent, GetKeyName(kvp.Key));
				IList<object> items = kvp.Value as IList<object>;
				int listCount = 0;
				int newIndentLevel = indentLevel + 2;
				string newIndent = new string(' ', newIndentLevel);
				
				foreach (object value in items)
				{
					if (listCount++ > 0)
					{
						sb.Append(',');
					}
					sb.AppendLine();
					AppendItem(new KeyValuePair<string, object>(string.Empty, value), newIndentLevel, newIndent, sb);
				}
				// The format arguments are swapped, so the newline comes first and the bracket
				// closes on its own line at the entry's indent.
				sb.AppendFormat("{1}{0}]", indent, Environment.NewLine);
			}
			else
			{
				sb.AppendFormat("{0}{1}{2}", indent, GetKeyName(kvp.Key), Serialize(kvp.Value));
			}
		}

		private static string FormatJson(IDictionary jsonData, int indentLevel)
		{
			StringBuilder sb = new StringBuilder();
			string indent = new string(' ', indentLevel);
			int itemCount = 0;
			foreach (object key in jsonData.Keys)
			{
				if (itemCount++ > 0)
				{
					sb.Append(',');
				}
				sb.AppendLine();
				// The as cast turns a non-string key into null, and that entry is then written
				// without a name.
				AppendItem(new KeyValuePair<string, object>(key as string, jsonData[key]), indentLevel, indent, sb);
			}
			return sb.ToString();
		}
	}
}
