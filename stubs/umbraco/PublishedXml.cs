// Stand-in for the CMS host's published content cache as the legacy API reads it (umbraco.library.NiceUrl,
// umbraco.presentation.UmbracoContext.GetXml). Not the host itself; only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Umbraco.Core;
using Umbraco.Core.Models;

namespace umbraco
{
    public static partial class library
    {
        /// <summary>The URL of a published node: the URL names of its published ancestors and itself (/a/b/);
        /// "#" when the node is not published.</summary>
        public static string NiceUrl(int nodeID)
        {
            var node = presentation.UmbracoContext.PublishedXml().SelectSingleNode("//*[@isDoc][@id='" + nodeID + "']");
            if (node == null) return "#";
            var names = new List<string>();
            for (var n = node; n != null && n.Attributes != null && n.Attributes["isDoc"] != null; n = n.ParentNode)
                names.Insert(0, Regex.Replace(n.Attributes["nodeName"].Value.ToLowerInvariant(), @"[^a-z0-9\-_]+", "-").Trim('-'));
            return "/" + string.Join("/", names) + "/";
        }
    }
}

namespace umbraco.presentation
{
    public partial class UmbracoContext
    {
        /// <summary>The published content XML: &lt;root id="-1"&gt; with each published document's cmsContentXml
        /// element nested under its parent.</summary>
        public XmlDocument GetXml() { return PublishedXml(); }

        internal static XmlDocument PublishedXml()
        {
            var xd = new XmlDocument();
            var root = xd.AppendChild(xd.CreateElement("root"));
            ((XmlElement)root).SetAttribute("id", "-1");
            var byId = new Dictionary<int, XmlNode> { { -1, root } };
            foreach (var row in ApplicationContext.Current.DatabaseContext.Database.Fetch<XmlRow>(
                "SELECT x.nodeId AS NodeId, n.parentID AS ParentId, x.xml AS Xml FROM cmsContentXml x INNER JOIN umbracoNode n ON n.id = x.nodeId " +
                "WHERE n.nodeObjectType = @0 AND n.trashed = 0 AND EXISTS (SELECT d.nodeId FROM cmsDocument d WHERE d.nodeId = n.id AND d.published = 1) " +
                "ORDER BY n.level, n.sortOrder", NodeObjectTypes.Document))
            {
                XmlNode parent;
                if (!byId.TryGetValue(row.ParentId, out parent)) continue;
                var doc = new XmlDocument();
                doc.LoadXml(row.Xml);
                byId[row.NodeId] = parent.AppendChild(xd.ImportNode(doc.DocumentElement, true));
            }
            return xd;
        }

        public class XmlRow
        {
            public int NodeId { get; set; }
            public int ParentId { get; set; }
            public string Xml { get; set; }
        }
    }
}
