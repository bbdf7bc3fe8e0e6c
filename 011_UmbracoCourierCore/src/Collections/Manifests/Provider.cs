/*
 * Represents one provider section of a manifest: the provider's Guid, whether all of its items are
 * included, a dependency level, and the manifest items chosen from it. CreateFromXmlNode reads a
 * "provider" element and its child "item" elements, and ToXml writes the same attribute names
 * back, so the two round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Umbraco.Core.IO;

namespace Umbraco.Courier.Core.Collections.Manifests
{
    [DataContract()]
    public class Provider
    {
        [DataMember()]
        public Guid Id { get; set; }

        [DataMember]
        public bool IncludeAll { get; set; }

        [DataMember()]
        public List<Item> Items { get; set; }

        [DataMember()]
        public int DependecyLevel { get; set; }

        public Provider()
        {
            Items = new List<Item>();
        }

        #region Load/Save Manifest XML
        public static Provider CreateFromXmlNode(XmlNode node)
        {
            var provider = new Provider();

            if (node.Attributes["id"] != null)
                provider.Id = new Guid(node.Attributes["id"].Value);

            if (node.Attributes["includeAll"] != null)
                provider.IncludeAll = true.ToString() == node.Attributes["includeAll"].Value;

            if (node.Attributes["dependecyLevel"] != null)
            {
                int depLevel = 0;
                // TryParse sets its out value to 0 on failure, so "3" gives 3 and "x" gives 0.
                Int32.TryParse(node.Attributes["dependecyLevel"].Value, out depLevel);
                provider.DependecyLevel = depLevel;
            }

            // Children are read after the id is set, so each Item receives this provider's Guid.
            var children = node.SelectNodes("./item");
            foreach (XmlNode childNode in children)
                provider.Items.Add(Item.CreateFromXmlNode(provider.Id, childNode));

            return provider;
        }

        public XmlNode ToXml()
        {
            var xml = new XmlDocument();
            var prvNode = xml.CreateElement("provider");

            var nodeName = xml.CreateAttribute("id");
            nodeName.Value = this.Id.ToString();

            var nodeInc = xml.CreateAttribute("includeAll");
            nodeInc.Value = IncludeAll.ToString();

            var depLevel = xml.CreateAttribute("dependecyLevel");
            depLevel.Value = DependecyLevel.ToString();

            prvNode.Attributes.Append(nodeName);
            prvNode.Attributes.Append(nodeInc);
            prvNode.Attributes.Append(depLevel);
            // Each item's node comes from its own XmlDocument and must be imported into this one
            // before appending; unlike in Item.ToXml, Items is not checked for null here.
            foreach (var item in Items)
            {

                prvNode.AppendChild(xml.ImportNode(item.ToXml(), true));
            }

            return prvNode;
        }
        #endregion
    }
}
