// Stand-in for the CMS host's legacy library (umbraco.library): published cache and data type prevalues.
// Not the host itself; only the members the parts call.
using System.Xml;
using System.Xml.XPath;
using Umbraco.Core;

namespace umbraco
{
    public static partial class library
    {
        /// <summary>Writes the node's published XML to cmsContentXml (the published cache).</summary>
        public static void UpdateDocumentCache(int DocumentId)
        {
            umbraco.cms.businesslogic.web.Document.WriteContentXml(DocumentId);
        }

        /// <summary>&lt;preValues&gt;&lt;preValue id="…"&gt;value&lt;/preValue&gt;…&lt;/preValues&gt; of the data type
        /// (cmsDataTypePreValues, by sort order); the iterator's Current is the document.</summary>
        public static XPathNodeIterator GetPreValues(int Id)
        {
            var xd = new XmlDocument();
            var root = xd.AppendChild(xd.CreateElement("preValues"));
            foreach (var row in ApplicationContext.Current.DatabaseContext.Database.Fetch<PreValueRow>(
                "SELECT id AS Id, [value] AS Value FROM cmsDataTypePreValues WHERE datatypeNodeId = @0 ORDER BY sortorder, id", Id))
            {
                var e = xd.CreateElement("preValue");
                e.SetAttribute("id", row.Id.ToString());
                e.AppendChild(xd.CreateTextNode(row.Value ?? ""));
                root.AppendChild(e);
            }
            return xd.CreateNavigator().Select(".");
        }

        public class PreValueRow
        {
            public int Id { get; set; }
            public string Value { get; set; }
        }
    }
}
