using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Raltero.Utils.Xml
{
	/// <summary>
	/// Basic XML node class that can store element data and attributes.
	/// </summary>
	public class XmlNode
	{
		/// <summary>
		/// The actual node name
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The actual value of the node
		/// </summary>
		public string Value { get; private set; }

		/// <summary>
		/// Collection of child nodes
		/// </summary>
		private IList<XmlNode> children;

		/// <summary>
		/// Collection of node attributes
		/// </summary>
		private Dictionary<string, XmlAttribute> attributes;

		/// <summary>
		/// Current parent of the node
		/// </summary>
		private XmlNode parent;

		/// <summary>
		/// Cached tab characters for ToString()
		/// </summary>
		private static string outputTabs;

		#region Constructors

		/// <summary>
		/// Constructor for creation of node, used by class descendants
		/// </summary>
		/// <param name="parent">Actual node parent</param>
		/// <param name="name">Actual name of node</param>
		/// <param name="text">Actual value of node</param>
		public XmlNode(XmlNode parent, string name, string text)
		{
			// A node built with this constructor needs a parent and a non-blank name. The text may
			// be empty but not null, so Value is never null.
			Validation.CheckNotNull(parent, "parent");
			Validation.CheckString(name, "name");
			Validation.CheckNotNull(text, "text");

			Parent = parent;
			Name = name;
			Value = text;
		}

		/// <summary>
		/// Constructor for creation of node, used by class descendants.
		/// Leaves values as empty instead of null.
		/// </summary>
		protected XmlNode()
		{
			// Used by the document node, which has no parent. An empty name here would be rejected
			// by CheckString.
			Name = string.Empty;
			Value = string.Empty;
		}

		/// <summary>
		/// Constructor for creation of a node, used to write an xml document.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public XmlNode(string name, string value)
		{
			// No parent is set; AddChild or AddAttribute assigns one later.
			Validation.CheckString(name, "name");
			Validation.CheckNotNull(value, "value");

			Name = name;
			Value = value;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Only the five named XML entities are decoded; any other "&amp;...;" sequence, such as a
		/// numeric reference, is copied unchanged. A null argument throws NullReferenceException.
		/// </summary>
		public static string UnescapeString(string valueString)
		{
			int amp = valueString.IndexOf('&');
			if (amp == -1)
			{
				return valueString;
			}
			StringBuilder builder = new StringBuilder(valueString.Length);
			
			int pnext = 0;
			do
			{
				if ((amp) > pnext)
				{
					builder.Append(valueString, pnext, amp - pnext);
				}

				// The entity is taken as the text from this '&' up to the next ';' after it.
				int semi = valueString.IndexOf(';', amp);
				if (semi == -1)
				{
					// A '&' with no ';' after it is kept as a literal, and scanning resumes after
					// it.
					builder.Append('&');
					pnext = amp + 1;
				}
				else
				{
					string escapeSequence = valueString.Substring(amp, semi - amp + 1);

					if (escapeSequence == "&lt;") { builder.Append('<'); }
					else if (escapeSequence == "&gt;") { builder.Append('>'); }
					else if (escapeSequence == "&quot;") { builder.Append('"'); }
					else if (escapeSequence == "&apos;") { builder.Append('\''); }
					else if (escapeSequence == "&amp;") { builder.Append('&'); }
					else { builder.Append(escapeSequence); }
					pnext = semi + 1;
				}
				// Scanning resumes after the consumed entity, so decoded text is not decoded
				// again: "&amp;lt;" gives "&lt;", not "<".
				amp = valueString.IndexOf('&', pnext);
			}
				while (amp != -1);

			// Appends the text after the last entity, for example "c" in "&lt;c".
			if (pnext < valueString.Length)
			{
				builder.Append(valueString, pnext, valueString.Length - pnext);
			}

			return builder.ToString();
		}

		/// <summary>
		/// All five XML special characters are replaced, including both quote kinds, so the result
		/// fits inside a double-quoted attribute. For example, a&lt;"b" becomes
		/// a&amp;lt;&amp;quot;b&amp;quot;. A null argument throws NullReferenceException.
		/// </summary>
		public static string EscapeString(string valueString)
		{
			StringBuilder builder = new StringBuilder(valueString.Length);

			for (int i = 0; i < valueString.Length; i++)
			{
				switch (valueString[i])
				{
					case '<': builder.Append("&lt;"); break;
					case '>': builder.Append("&gt;"); break;
					case '"': builder.Append("&quot;"); break;
					case '\'': builder.Append("&apos;"); break;
					case '&': builder.Append("&amp;"); break;
					default: builder.Append(valueString[i]); break;
				}
			}
			return builder.ToString();
		}

		#endregion

		#region Constructor Properties

		/// <summary>
		/// Internal attribute collection
		/// </summary>
		private Dictionary<string, XmlAttribute> InternalAttributes
		{
			get
			{
				// The dictionary is created on first use; GetAttribute reads the field directly so
				// that lookups on a node without attributes allocate nothing.
				if (attributes == null)
				{
					attributes = new Dictionary<string, XmlAttribute>();
				}

				return attributes;
			}
		}

		#endregion

		#region Constructor methods

		/// <summary>
		/// Internal method to add an attribute to the node.
		/// </summary>
		/// <param name="attribute">Attribute to add</param>
		protected internal virtual void AddAttribute(XmlAttribute attribute)
		{
			// An attribute with the same name replaces the earlier one, so the last value wins.
			attribute.Parent = this;
			InternalAttributes[attribute.Name] = attribute;
		}

		/// <summary>
		/// Appends text to the node's existing text.
		/// </summary>
		/// <param name="text">The text to append</param>
		protected internal void AppendText(string text)
		{
			// Appending null leaves Value unchanged, since string concatenation treats null as
			// empty.
			Value += text;
		}

		/// <summary>
		/// Internal children list, write access
		/// </summary>
		protected IList<XmlNode> InternalChildren
		{
			get
			{
				if (children == null)
				{
					children = new List<XmlNode>();
				}

				return children;
			}
		}

		/// <summary>
		/// Internal write access to node's parent
		/// </summary>
		protected internal XmlNode Parent
		{
			set
			{
				// Overwrites the parent given to the constructor; AddChild and AddAttribute always
				// set it to the node being added to.
				parent = value;
			}
		}

		#endregion

		#region Access Properties

		/// <summary>
		/// Read-only access to the list of child nodes.
		/// </summary>
		public IEnumerable<XmlNode> ChildNodes
		{
			get
			{
				// This is the backing list itself, so a held reference sees children added later.
				// Reading this property also creates the list.
				return InternalChildren;
			}
		}

		/// <summary>
		/// Read-only access to the node's attributes.
		/// </summary>
		public IEnumerable<XmlAttribute> Attributes
		{
			get
			{
				return InternalAttributes.Values;
			}
		}
		
		/// <summary>
		/// Returns true if the node has any children
		/// </summary>
		/// <value>True if the node has child nodes</value>
		public bool HasChildren
		{
			get
			{
				// The field is read directly so that asking about an empty node does not allocate
				// a list.
				return ((children != null) && (children.Count > 0));
			}
		}

		/// <summary>
		/// Get a specified child node by its name. Returns null if none
		/// exist with the specified node name.
		/// </summary>
		/// <example>
		/// XmlNode dataPiece = node["data"];
		/// </example>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public XmlNode this[string nodeName]
		{
			get
			{
				Validation.CheckString(nodeName, "nodeName");

				// A leading '@' switches to an attribute lookup, so node["@id"] returns the
				// attribute "id". A bare "@" has no name and throws.
				if (nodeName[0] == '@')
				{
					if (nodeName.Length == 1)
					{
						throw new ArgumentException("Attribute name missing", "nodeName");
					}

					return GetAttribute(nodeName.Substring(1));
				}

				if (children != null)
				{
					foreach (XmlNode child in children)
					{
						// Matching is case-sensitive, and only the first child with this name is
						// returned.
						if (child.Name == nodeName)
						{
							return child;
						}
					}
				}

				return null;
			}
		}
		#endregion

		#region Access Methods

		/// <summary>
		/// Add a node attribute and its value to the node. Used when writing
		/// an xml document.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void AddAttribute(string name, string value)
		{
			Validation.CheckString(name, "name");
			Validation.CheckNotNull(value, "value");

			// The value is unescaped on the way in and escaped on output, so "&lt;" and "<" are
			// both written as "&lt;".
			AddAttribute(new XmlAttribute(this, name, UnescapeString(value)));
		}
		
		/// <summary>
		/// Add a node attribute and its value to the node. Used when writing
		/// an xml document.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void AddAttribute(string name, object value)
		{
			Validation.CheckNotNull(value, "value");

			// The name is validated by the string overload. ToString uses the current culture, so
			// 1.5 may be stored as "1,5".
			AddAttribute(name, value.ToString());
		}

		/// <summary>
		/// Add the specified child node to this node.
		/// </summary>
		/// <param name="child">Child to add</param>
		public virtual void AddChild(XmlNode child)
		{
			// Children keep insertion order, which is also their output order, and duplicate names
			// are allowed.
			child.Parent = this;
			InternalChildren.Add(child);
		}


		/// <summary>
		/// Get a node attribute value by its name, case-sensitive.
		/// Returns null if the attribute does not exist.
		/// </summary>
		/// <param name="attrName"></param>
		/// <returns></returns>
		public XmlAttribute GetAttribute(string attrName)
		{
			// The name must be non-blank. A node without attributes returns null without creating
			// the dictionary.
			Validation.CheckString(attrName, "attrName");

			XmlAttribute attribute = null;

			if (attributes != null)
			{
				attributes.TryGetValue(attrName, out attribute);
			}

			return attribute;
		}

		/// <summary>
		/// Get all child nodes with the specified node name.
		/// </summary>
		/// <param name="nodeName">Node name of child nodes to locate</param>
		/// <returns>An empty collection if none are found</returns>
		public IEnumerable<XmlNode> GetChildren(string nodeName)
		{
			// A new list is returned on every call, empty if nothing matches; the local
			// deliberately hides the field.
			IList<XmlNode> children = new List<XmlNode>();

			foreach (XmlNode child in this.InternalChildren)
			{
				if (child.Name == nodeName)
				{
					children.Add(child);
				}
			}

			return children;
		}

		/// <summary>
		/// Get the node value as a boolean. The boolean is parsed from the value
		/// and is recognized in ANY case variation for "true"/"false" or 0/1 values.
		/// </summary>
		/// <returns></returns>
		public bool GetValueAsBool()
		{
			bool value;
			// The text "true" or "false" is accepted in any case. Otherwise any Int32 is accepted,
			// with non-zero meaning true: "2" and "-1" give true, "0" gives false, and "yes"
			// throws FormatException.
			if (!bool.TryParse(Value, out value))
			{
				int intValue;
				if (!int.TryParse(Value, out intValue))
				{
					throw new FormatException("Boolean conversion expecting true/false or Int32 value");
				}

				value = (intValue != 0);
			}

			return value;
		}

		/// <summary>
		/// Get the node value as an Int32
		/// </summary>
		public int GetValueAsInt32()
		{
			// Parsing uses the current culture; Value is never null, so only a format or range
			// error can be thrown.
			return Int32.Parse(Value);
		}

		/// <summary>
		/// Get the node value as an Int32. If the node value does not
		/// exist or conversion fails then the default value will be returned.
		/// </summary>
		/// <returns>Int32</returns>
		public int GetValueAsInt32(int defaultValue)
		{
			int value = defaultValue;
			try
			{
				// Text that is not a number, such as "abc", yields defaultValue.
				value = GetValueAsInt32();
			}
			catch (FormatException)
			{
			}

			return value;
		}
		
		/// <summary>
		/// Get the node value as an unsigned Int64
		/// </summary>
		public UInt64 GetValueAsUInt64()
		{
			return UInt64.Parse(Value);
		}

		/// <summary>
		/// Get the node value as a float
		/// </summary>
		public float? GetValueAsFloat()
		{
			float? result = null;
			try
			{
				// Parsing uses the current culture, unlike GetValueAsDateTime, which uses the
				// invariant culture. Text that is not a number, including empty text, gives null.
				result = float.Parse(Value);
			}
			catch (FormatException)
			{
			}
			return result;
		}

		/// <summary>
		/// Get the node value as a version
		/// </summary>
		/// <returns>A valid Version instance</returns>
		public Version GetValueAsVersion()
		{
			// The Version constructor needs two to four numeric parts, so "1" throws
			// ArgumentException.
			return new Version(Value);
		}

		/// <summary>
		/// Parse the node value into the specified enum type.
		/// </summary>
		/// <param name="enumType">Type of enumeration to parse node value for</param>
		/// <returns></returns>
		public object GetValueAsEnum(Type enumType)
		{
			Validation.CheckNotNull(enumType, "enumType");
			if (enumType.IsGenericType && enumType.FullName.StartsWith(typeof(Nullable<>).FullName))
			{
				enumType = enumType.GetGenericArguments()[0];
			}
			Validation.CheckEnumType(enumType, "enumType");

			// Matching ignores case and also accepts numeric strings and comma-separated flag
			// names.
			return Enum.Parse(enumType, Value, true);
		}

		/// <summary>
		/// Parse the node value into the specified enum type.
		/// </summary>
		/// <typeparam name="T">Enum type</typeparam>
		/// <returns>An instance of the enum type</returns>
		public T GetValueAsEnum<T>()
		{
			// For a nullable enum T, the boxed underlying enum value unboxes into T.
			return (T) GetValueAsEnum(typeof(T));
		}

		/// <summary>
		/// Get the node value as a DateTime
		/// </summary>
		public DateTime GetValueAsDateTime()
		{
			// Only this exact pattern is accepted: no fractional seconds and a literal trailing Z.
			// The result has DateTimeKind.Utc.
			return DateTime.ParseExact(Value,
				"yyyy-MM-dd'T'HH:mm:ss'Z'",
				CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		/// <summary>
		/// Get an attribute value by its name, when you are sure
		/// that the node will be found.
		/// </summary>
		/// <param name="attrName"></param>
		/// <returns></returns>
		public string GetAttributeAsString(string attrName)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				// The missing case returns null here, while other overloads return a caller-chosen
				// default.
				return null;
			}

			return attribute.Value;
		}

		/// <summary>
		/// Get a node attribute value as a string. This returns the default
		/// value when the specified attribute does not exist.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		public string GetAttributeAsString(string attrName, string defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return defaultValue;
			}
			return attribute.Value;
		}

		/// <summary>
		/// Get an attribute value as a boolean, this returns the default
		/// value when the attribute does not exist.
		/// </summary>
		/// <param name="attrName"></param>
		/// <returns></returns>
		public bool GetAttributeAsBool(string attrName, bool defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return defaultValue;
			}

			// The default covers only a missing attribute; text that cannot be parsed throws
			// FormatException.
			return attribute.GetValueAsBool();
		}

		/// <summary>
		/// Get an attribute value as Int32, this returns the default value when
		/// the attribute does not exist or is not an Int32.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		public int GetAttributeAsInt32(string attrName, int defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return defaultValue;
			}

			// The default covers both a missing attribute and text that is not a number.
			return attribute.GetValueAsInt32(defaultValue);
		}

		/// <summary>
		/// Get an attribute value as Int32, this returns null when
		/// the attribute does not exist.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <returns>Int32 value or null if it does not exist</returns>
		public int? GetAttributeAsInt32(string attrName)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return null;
			}

			// A present attribute whose text cannot be parsed throws instead of returning null.
			return attribute.GetValueAsInt32();
		}

		/// <summary>
		/// Get an attribute value as UInt64, this returns the default value
		/// if the attribute does not exist.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		public UInt64 GetAttributeAsUInt64(string attrName, UInt64 defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return defaultValue;
			}

			// The default covers only a missing attribute; text that cannot be parsed throws.
			return attribute.GetValueAsUInt64();
		}

		/// <summary>
		/// Get an attribute value as float, this returns null if the
		/// attribute does not exist or is not a float.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <returns></returns>
		public float? GetAttributeAsFloat(string attrName)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return null;
			}

			// Both a missing attribute and text that is not a number give null.
			return attribute.GetValueAsFloat();
		}

		/// <summary>
		/// Get the specified node attribute as a version, returns default value
		/// if the attribute does not exist.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public Version GetAttributeAsVersion(string attrName, Version defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);
			if (attribute == null)
			{
				return defaultValue;
			}

			// The default covers only a missing attribute; a malformed version throws.
			return attribute.GetValueAsVersion();
		}

		/// <summary>
		/// Get an attribute value as Enum, this returns the default value
		/// when the attribute does not exist.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <param name="defaultValue">Default Enum value</param>
		/// <returns></returns>
		public T GetAttributeAsEnum<T>(string attrName, T defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return defaultValue;
			}

			// The default covers only a missing attribute; an unknown name throws.
			return attribute.GetValueAsEnum<T>();
		}

		/// <summary>
		/// Get an attribute value as DateTime, this returns the default value
		/// when the attribute does not exist.
		/// </summary>
		/// <param name="attrName">Attribute name</param>
		/// <param name="defaultValue">Default DateTime value</param>
		/// <returns></returns>
		public DateTime GetAttributeAsDateTime(string attrName, DateTime defaultValue)
		{
			XmlAttribute attribute = GetAttribute(attrName);

			if (attribute == null)
			{
				return defaultValue;
			}

			// The default covers only a missing attribute; any other format throws
			// FormatException.
			return attribute.GetValueAsDateTime();
		}
		#endregion

		#region Output methods

		private static string GetTabs(int indentLevel)
		{
			if (outputTabs == null)
			{
				// The tab cache holds 40 tabs, so indentLevel must be 0 to 40 or Substring throws
				// ArgumentOutOfRangeException.
				outputTabs = string.Empty.PadRight(40, '\t');
			}
			return outputTabs.Substring(0, indentLevel);
		}

		public override string ToString()
		{
			return ToString(0);
		}

		public virtual string ToString(int indentLevel)
		{
			StringBuilder xml = new StringBuilder();
			// Every attribute is followed by a space, so output looks like <item a="1" /> or, with
			// no attributes, <item />.
			xml.AppendFormat("{0}<{1} ", GetTabs(indentLevel), Name);
			foreach (XmlAttribute attribute in Attributes)
			{
				// Attribute ToString escapes the value, so the text is written the way it is
				// stored, with one level of escaping.
				xml.AppendFormat("{0} ", attribute);
			}
			if (HasChildren)
			{
				xml.AppendFormat(">{0}", Environment.NewLine);
				foreach (XmlNode child in ChildNodes)
				{
					// Each child is indented one tab deeper and already ends with a newline.
					xml.Append(child.ToString(indentLevel+1));
				}
				xml.AppendFormat("{1}</{2}>{0}", Environment.NewLine, GetTabs(indentLevel), Name);
			}
			else
			{
				xml.AppendFormat("/>{0}", Environment.NewLine);
			}

			return xml.ToString();
		}

		#endregion
	}
}
