using System.Xml;

namespace Umbraco.Courier.Core.Helpers
{
    /// <summary>
    /// Small XML helpers used by the settings, manifests and compare files.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// The text of the node; "" when the node is missing.
        /// </summary>
        public static string GetNodeValue(this XmlNode node)
        {
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// A new element with one text child (not yet appended).
        /// </summary>
        public static XmlNode addTextNode(this XmlDocument xd, string name, string value)
        {
            XmlNode node = xd.CreateNode(XmlNodeType.Element, name, "");
            node.AppendChild(xd.CreateTextNode(value));
            return node;
        }

        public static XmlAttribute addAttribute(this XmlDocument xd, string name, string value)
        {
            var attribute = xd.CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }

        /// <summary>
        /// Loads the file (throws when it is missing or not XML).
        /// </summary>
        public static XmlDocument OpenAsXmlDocument(string path)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            return doc;
        }
    }
}
