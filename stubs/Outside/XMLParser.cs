// Stand-in for the XMLParser script the viewer used with XMLNode/XMLNodeList. Not the original code; built on System.Xml.
// Tree shape: the returned node maps the root tag to a list holding the root element; each element node maps
// "@attr" to attribute values, "_text" to its text, and each child tag to a list of those children in order.
// It was a script beside XMLNode and XMLNodeList, so it is compiled with src (Assembly-CSharp.csproj).
using System.Xml;

public class XMLParser
{
	public XMLNode Parse(string content)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(content.TrimStart('\uFEFF'));
		XMLNode root = new XMLNode();
		Add(root, doc.DocumentElement);
		return root;
	}

	static void Add(XMLNode parent, XmlElement element)
	{
		XMLNode node = new XMLNode();
		foreach (XmlAttribute a in element.Attributes)
			node["@" + a.Name] = a.Value;
		string text = null;
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement e)
				Add(node, e);
			else if (child is XmlText || child is XmlCDataSection)
				text += child.Value;
		}
		if (text != null)
			node["_text"] = text;
		XMLNodeList list = (XMLNodeList)parent[element.Name];
		if (list == null)
			parent[element.Name] = list = new XMLNodeList();
		list.Add(node);
	}
}
