// DALTETEC XML reader: parses a document into a tree of XMLNode (tag name, attributes, text, children).
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.XML
{
	public class XMLNode
	{
		public string tagName;
		public string cdata = string.Empty;
		public Dictionary<string, string> attributes = new Dictionary<string, string>();
		public ArrayList children = new ArrayList();
	}

	public class XMLReader
	{
		public XMLNode read(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			XMLNode root = new XMLNode();
			root.tagName = string.Empty;
			foreach (XmlNode child in document.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
					root.children.Add(Convert((XmlElement)child));
			}
			return root;
		}

		private XMLNode Convert(XmlElement element)
		{
			XMLNode node = new XMLNode();
			node.tagName = element.Name;
			foreach (XmlAttribute attribute in element.Attributes)
				node.attributes[attribute.Name] = attribute.Value;
			foreach (XmlNode child in element.ChildNodes)
			{
				switch (child.NodeType)
				{
					case XmlNodeType.Element:
						node.children.Add(Convert((XmlElement)child));
						break;
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
					case XmlNodeType.SignificantWhitespace:
						node.cdata += child.Value;
						break;
				}
			}
			return node;
		}
	}
}
