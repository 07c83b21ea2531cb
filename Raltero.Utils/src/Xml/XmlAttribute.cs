using System;

namespace Raltero.Utils.Xml
{
	/// <summary>
	/// Simple data structure containing an attribute definition
	/// </summary>
	public class XmlAttribute : XmlNode
	{
		public XmlAttribute(XmlNode parent, string name, string value) :
				base(parent, name, value)
		{
		}

		/// <summary>
		/// An attribute is a leaf, so both ways of nesting content are closed off.
		/// </summary>
		protected internal override void AddAttribute(XmlAttribute attribute)
		{
			throw new Exception("XmlAttribute cannot have attributes");
		}

		public override void AddChild(XmlNode child)
		{
			throw new Exception("XmlAttribute cannot have child nodes");
		}

		public override string ToString()
		{
			// The stored value is unescaped (see AddAttribute), so escaping here gives one level
			// of escaping: stored a&b is written as "a&amp;b".
			return string.Format("{0}=\"{1}\"", Name, EscapeString(Value));
		}
	}
}
