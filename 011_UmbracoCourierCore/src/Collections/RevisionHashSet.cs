/*
 * Builds a hash snapshot of items and resources and writes it as an XML document. The Add
 * overloads fill two dictionaries, one for resources and one for items; each item entry also keeps
 * its dependency ids and resource paths. ToXml then reads both dictionaries and writes one node
 * per entry, with each item's resource and dependency lists reduced to single checksums. The two
 * small classes after it are the value types held in those dictionaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Collections
{
    [Obsolete("This is no longer used and will be removed in future versions"), EditorBrowsable(EditorBrowsableState.Never)]
    public class RevisionHashSet
    {
        /// <summary>
        /// Keyed by the resource's extract path with leading tildes removed; the same string is
        /// stored in Path.
        /// </summary>
        public SerializableDictionary<string, RevisionHashSetResource> Resources = new SerializableDictionary<string, RevisionHashSetResource>();

        /// <summary>
        /// Keyed by ItemId.ToString(), which ToXml writes back out as the item's key attribute.
        /// </summary>
        public SerializableDictionary<string, RevisionHashSetItem> Items = new SerializableDictionary<string, RevisionHashSetItem>();

        /// <summary>
        /// adds resource to hashset
        /// </summary>
        /// <param name="r"></param>
        public void Add(Resource r)
        {
            // Trimming makes "~/css/site.css" and "/css/site.css" share the key "/css/site.css".
            string key = r.ExtractToPath.TrimStart('~');
            // A repeated key is ignored, so the first resource added keeps its hash.
            if (!Resources.ContainsKey(key))
            {
                var hsr = new RevisionHashSetResource
                {
                    Path = key,
                    Hash = r.GetHash()
                };
                Resources.Add(key, hsr);

            }
        }

        /// <summary>
        ///  adds item to hashset
        /// </summary>
        /// <param name="i"></param>
        public void Add(Item i)
        {
            // Duplicate items are skipped the same way, and the first hash and lists are kept.
            if (!Items.ContainsKey(i.ItemId.ToString()))
            {

                var hsi = new RevisionHashSetItem
                {
                    ItemId = i.ItemId,
                    Hash = i.GetHash()
                };

                // Only dependency ids are kept, which is all ToXml needs to checksum them.
                foreach (var d in i.Dependencies)
                {
                    hsi.Dependencies.Add(d.ItemId);
                }

                foreach (var r in i.Resources)
                {
                    // Paths are trimmed with the same rule as resource keys.
                    hsi.Resources.Add(r.ExtractToPath.TrimStart('~'));
                }

                Items.Add(i.ItemId.ToString(), hsi);
            }
        }

        /// <summary>
        /// Converts the hashset into Xml
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXml()
        {
            var x = new XmlDocument();
            XmlNode root = Xml.addTextNode(x, "compare", "");
            x.AppendChild(root);
            XmlNode resources = Xml.addTextNode(x, "resources", "");
            foreach (KeyValuePair<string, RevisionHashSetResource> r in Resources)
            {
                XmlNode resource = Xml.addTextNode(x, "resource", "");
                resource.Attributes.Append(Xml.addAttribute(x, "key", r.Key));
                resource.AppendChild(Xml.addTextNode(x, "hash", r.Value.Hash));
                resources.AppendChild(resource);
            }
            root.AppendChild(resources);

            var items = Xml.addTextNode(x, "items", "");

            foreach (var i in Items)
            {
                XmlNode item = Xml.addTextNode(x, "item", "");
                item.AppendChild(Xml.addTextNode(x, "hash", i.Value.Hash));

                var resourceFilesAsString = "";
                // Ordering by lowercase makes the checksum independent of insertion order, but
                // values are joined as stored with no separator, so ["b", "A"] yields "Ab".
                foreach (var s in i.Value.Resources.OrderBy(p => p.ToString().ToLower()))
                {
                    resourceFilesAsString += s;
                }

                // The whole resource list becomes one checksum, so any added, removed or renamed
                // path changes it.
                item.AppendChild(Xml.addTextNode(x, "resources", IO.CheckSumFromString(resourceFilesAsString)));

                var dependants = "";
                foreach (var s in i.Value.Dependencies.OrderBy(p => p.ToString().ToLower()))
                {
                    dependants += s;
                }

                item.AppendChild(Xml.addTextNode(x, "dependencies", IO.CheckSumFromString(dependants)));
                item.AppendChild(Xml.addTextNode(x, "hash", i.Value.Hash));
                item.Attributes.Append(Xml.addAttribute(x, "key", i.Key));
                items.AppendChild(item);
            }
            root.AppendChild(items);
            return x;

        }
    }


    [Obsolete("This is no longer used and will be removed in future versions"), EditorBrowsable(EditorBrowsableState.Never)]
    public class RevisionHashSetItem
    {
        public ItemIdentifier ItemId { get; set; }

        public List<string> Resources { get; set; }
        public List<ItemIdentifier> Dependencies { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Both lists start empty so Add can append to them without null checks.
        /// </summary>
        public RevisionHashSetItem()
        {
            Resources = new List<string>();
            Dependencies = new List<ItemIdentifier>();

        }
    }

    [Obsolete("This is no longer used and will be removed in future versions"), EditorBrowsable(EditorBrowsableState.Never)]
    public class RevisionHashSetResource
    {
        public String Path { get; set; }

        public String Hash { get; set; }
    }
}
