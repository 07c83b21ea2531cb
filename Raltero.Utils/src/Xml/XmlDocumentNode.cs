using System;
using System.Text;

namespace Raltero.Utils.Xml
{
	/// <summary>
	/// XmlDocumentNode is a subclass of XmlNode that is capable 
	/// of holding a reference to a single root node.
	/// </summary>
	public class XmlDocumentNode : XmlNode
	{
		#region Constructors

		/// <summary>
		/// XmlDocumentNode constructor.
		/// </summary>
		public XmlDocumentNode()
		{
		}

		#endregion

		#region General methods

		/// <summary>
		/// The document node carries only its root element, so attributes are refused.
		/// </summary>
		protected internal override void AddAttribute(XmlAttribute attribute)
		{
			throw new Exception("XmlDocument cannot have attributes");
		}

		/// <summary>
		/// Override the XmlNode method to ensure that an XML document
		/// can only have a single root element.
		/// </summary>
		/// <param name="child">Child node the add to the current node</param>
		public override void AddChild(XmlNode child)
		{
			// A second call throws even if the same node is passed again, which keeps exactly one
			// root.
			if (HasChildren)
			{
				throw new Exception("XmlDocument can only have a single child node");
			}

			base.AddChild(child);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Short-hand root node property, if the current document has any
		/// child nodes then the first is the root node.
		/// </summary>
		/// <value>The first child node or null if the node has no children</value>
		public XmlNode RootNode
		{
			get
			{
				// Returns null until a root has been added.
				return HasChildren ? InternalChildren[0] : null;
			}
		}

		#endregion

		public override string ToString()
		{
			StringBuilder xml = new StringBuilder();
			// The declaration is fixed text, so whatever writes this string out must really use
			// UTF-8 to match it.
			xml.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
			xml.Append(Environment.NewLine);
			if (HasChildren)
			{
				// Only the root is written; the document node's own empty name is never output.
				xml.Append(InternalChildren[0]);
			}

			return xml.ToString();
		}
	}
}
