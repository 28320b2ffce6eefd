// Stand-in for the XML parser the game's scripts use: XMLNode, XMLNodeList and XMLLoader, with the
// parsing handed to System.Xml.
using System.Collections;
using System.Text;
using System.Xml;

/// <summary>
/// An element: "_name", "_text", "@attribute" -> value, and each child name -> XMLNodeList. The
/// document is a node without a name holding the root element's list.
/// </summary>
public class XMLNode : Hashtable
{
    /// <summary>
    /// A path of names and indices joined by '>', as "config>0>cfg>0>@url"; null when a step is
    /// missing.
    /// </summary>
    private object GetObject(string path)
    {
        object current = this;
        foreach (string step in path.Split('>'))
        {
            XMLNodeList list = current as XMLNodeList;
            XMLNode node = current as XMLNode;
            int index;
            if (list != null && int.TryParse(step, out index))
            {
                current = index >= 0 && index < list.Count ? list[index] : null;
            }
            else if (node != null)
            {
                current = node[step];
            }
            else
            {
                return null;
            }
        }
        return current;
    }

    public XMLNode GetNode(string path) { return GetObject(path) as XMLNode; }

    public XMLNodeList GetNodeList(string path) { return GetObject(path) as XMLNodeList; }

    public string GetValue(string path) { return GetObject(path) as string; }

    /// <summary>
    /// The node written back as XML.
    /// </summary>
    public string GetXml()
    {
        StringBuilder sb = new StringBuilder();
        XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, ConformanceLevel = ConformanceLevel.Fragment };
        using (XmlWriter writer = XmlWriter.Create(sb, settings))
        {
            Write(writer);
        }
        return sb.ToString();
    }

    private void Write(XmlWriter writer)
    {
        string name = this["_name"] as string;
        if (name != null)
        {
            writer.WriteStartElement(name);
            foreach (DictionaryEntry e in this)
            {
                string key = (string)e.Key;
                if (key.StartsWith("@"))
                {
                    writer.WriteAttributeString(key.Substring(1), (string)e.Value);
                }
            }
        }
        foreach (DictionaryEntry e in this)
        {
            XMLNodeList list = e.Value as XMLNodeList;
            if (list != null)
            {
                foreach (XMLNode child in list)
                {
                    child.Write(writer);
                }
            }
        }
        string text = this["_text"] as string;
        if (!string.IsNullOrEmpty(text))
        {
            writer.WriteString(text);
        }
        if (name != null)
        {
            writer.WriteEndElement();
        }
    }
}

public class XMLNodeList : ArrayList
{
    public void Push(XMLNode node) { Add(node); }
}

public class XMLLoader
{
    /// <summary>
    /// The document node of the content; an element's "_text" is its own text, trimmed.
    /// </summary>
    public static XMLNode Parse(string content)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(content);
        XMLNode document = new XMLNode();
        Add(document, doc.DocumentElement);
        return document;
    }

    private static void Add(XMLNode parent, XmlElement element)
    {
        XMLNode node = new XMLNode();
        node["_name"] = element.Name;
        foreach (XmlAttribute a in element.Attributes)
        {
            node["@" + a.Name] = a.Value;
        }
        StringBuilder text = new StringBuilder();
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement)
            {
                Add(node, (XmlElement)child);
            }
            else if (child is XmlText || child is XmlCDataSection)
            {
                text.Append(child.Value);
            }
        }
        node["_text"] = text.ToString().Trim();
        XMLNodeList list = parent[element.Name] as XMLNodeList;
        if (list == null)
        {
            parent[element.Name] = list = new XMLNodeList();
        }
        list.Push(node);
    }
}
