/*
 * Represents one entry of a manifest tree: an item id under a provider, a display name, whether
 * its children are included, and nested child items. CreateFromXmlNode builds the tree from "item"
 * elements recursively, and ToXml writes it back with the same attribute names. GetIdentifier
 * turns an entry into an ItemIdentifier through an ExecutionContext. The provider id is not stored
 * in the item XML: it is supplied by the caller when reading and left out when writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Core;
using System.Xml.Serialization;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core.Collections.Manifests
{
    [DataContract()]
    public class Item
    {
        [DataMember()]
        public string Name { get; set; }

        [DataMember()]
        public string Id { get; set; }

        [DataMember()]
        public Guid ProviderId { get; set; }

        [DataMember]
        public bool IncludeChildren { get; set; }

        [DataMember()]
        public List<Item> Items { get; set; }

        public Item()
        {
            // Items starts empty so children can be added without a null check.
            this.Items = new List<Item>();

        }

        public Item(ItemIdentifier itemId)
        {
            this.Items = new List<Item>();
            this.Id = itemId.Id;
            this.ProviderId = itemId.ProviderId;
        }

        public ItemIdentifier GetIdentifier(ExecutionContext ctx)
        {
            return ctx.CreateId(Id, ProviderId);
        }

        #region Load/Save Manifest XML
        public static Item CreateFromXmlNode(Guid providerID, XmlNode node)
        {
            var item = new Item();

            if (node.Attributes["name"] != null)
                item.Name = node.Attributes["name"].Value;

            if (node.Attributes["id"] != null)
                item.Id = node.Attributes["id"].Value;

            // Only the exact text "True", which is what bool.ToString produces, sets the flag;
            // "true" or "1" leave it false.
            if (node.Attributes["includeChildren"] != null)
                item.IncludeChildren = true.ToString() == node.Attributes["includeChildren"].Value;


            // The same provider id is passed down unchanged, so every item in the subtree carries
            // the caller's provider.
            item.ProviderId = providerID;

            var children = node.SelectNodes("./item");
            foreach (XmlNode childNode in children)
                item.Items.Add(CreateFromXmlNode(providerID, childNode));

            return item;
        }

        public XmlNode ToXml()
        {
            // Each call builds its node in its own XmlDocument, which is why child nodes below are
            // imported before being appended.
            var xml = new XmlDocument();
            var itemNode = xml.CreateElement("item");

            var nodeName = xml.CreateAttribute("name");
            nodeName.Value = Name;

            var nodeId = xml.CreateAttribute("id");
            nodeId.Value = Id;

            var nodeInc = xml.CreateAttribute("includeChildren");
            nodeInc.Value = IncludeChildren.ToString();

            itemNode.Attributes.Append(nodeName);
            itemNode.Attributes.Append(nodeId);
            itemNode.Attributes.Append(nodeInc);

            // Items has a public setter and can be null here, so the loop is guarded.
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    itemNode.AppendChild(xml.ImportNode(item.ToXml(), true));
                }
            }

            return itemNode;
        }
        #endregion
    }
}
