// Stands in for the outside library FISCA.DSAClient: the XML holders that carry an envelope's body.
using System.IO;
using System.Xml;

namespace FISCA.DSAClient
{
    /// <summary>A piece of XML kept as a string.</summary>
    public class XmlStringHolder : IXmlable
    {
        public XmlStringHolder(string xml) { XmlString = xml; }

        public string XmlString { get; private set; }

        public void WriteTo(string fileName) { File.WriteAllText(fileName, XmlString); }
    }

    /// <summary>An XML element to read with XPath and build up.</summary>
    public class XmlHelper : IXmlable
    {
        private readonly XmlDocument _doc = new XmlDocument();

        public XmlHelper() : this("<Request/>") { }

        public XmlHelper(string xml) { _doc.LoadXml(xml); }

        public XmlHelper(IXmlable xml) : this(xml.XmlString) { }

        public XmlElement BaseElement { get { return _doc.DocumentElement; } }

        public XmlElement GetElement(string xpath) { return BaseElement.SelectSingleNode(xpath) as XmlElement; }

        public XmlElement[] GetElements(string xpath)
        {
            XmlNodeList nodes = BaseElement.SelectNodes(xpath);
            XmlElement[] result = new XmlElement[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
                result[i] = (XmlElement)nodes[i];
            return result;
        }

        /// <summary>The text of the first match, or "" when nothing matches.</summary>
        public string GetText(string xpath)
        {
            XmlNode node = BaseElement.SelectSingleNode(xpath);
            return node == null ? "" : node.InnerText;
        }

        public XmlElement AddElement(string name) { return AddElement(".", name, null); }

        public XmlElement AddElement(string parentXPath, string name, string text)
        {
            XmlElement element = _doc.CreateElement(name);
            if (text != null)
                element.InnerText = text;
            ((XmlElement)BaseElement.SelectSingleNode(parentXPath)).AppendChild(element);
            return element;
        }

        public string XmlString { get { return BaseElement.OuterXml; } }

        public void WriteTo(string fileName) { _doc.Save(fileName); }
    }
}
