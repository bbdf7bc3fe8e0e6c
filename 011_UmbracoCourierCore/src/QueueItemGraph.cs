/*
 * Builds a dependency tree of deployment items and tracks each item's processing state inside it.
 * Load records each item, its provider and the keys of its non-child dependencies. Compile then
 * turns these records into an XML tree: items that no loaded item depends on sit at the top, and
 * their loaded dependencies nest beneath them. Callers repeatedly take ItemsReadyForProcessing and
 * report back through MarkAsProcessed, MarkForPostProcessing or Remove, each of which edits every
 * node sharing a key. The count, query and export methods all read that XML, so Compile must run
 * before any of them.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using Umbraco.Courier.Core.ProviderModel;
using XmlHelper = Umbraco.Courier.Core.Helpers.Xml;

namespace Umbraco.Courier.Core
{
    public class QueueItemGraph : IDisposable
    {
        /// <summary>
        /// Per-key record held in LoadedItems; createItemXml copies its flags into XML attributes
        /// during Compile, and later marks change only the XML, not this record.
        /// </summary>
        public class LoadedItem
        {
            /// <summary>
            /// Trimmed keys of the item's non-child dependencies other than itself, filled by Load.
            /// </summary>
            public List<string> Dependencies { get; set; }
            /// <summary>
            /// True once another loaded item depends on this one; Compile leaves such items out of
            /// the top level.
            /// </summary>
            public bool IsDependency { get; set; }
            public bool IsProcessed { get; set; }
            public Item Item { get; set; }
            public bool NeedsPostProcessing { get; set; }
            public string UniqueKey { get; set; }
            /// <summary>
            /// Hides the item from AllItems and ItemsReadyForPostProcessing only; its XML nodes and
            /// ItemsReadyForProcessing are unaffected.
            /// </summary>
            public bool Skip { get; set; }
        }

        /// <summary>
        /// Null until Compile and after Dispose; each item node holds "0"/"1" flags plus key, name
        /// and type, and one key may occur in several nodes.
        /// </summary>
        XmlDocument GraphXml;
        /// <summary>
        /// Keyed by trimmed unique key; Load ignores a key already present, so the first item
        /// loaded for a key wins.
        /// </summary>
        Dictionary<string, LoadedItem> LoadedItems;
        
        /// <summary>
        /// One provider per provider Id, the first one seen.
        /// </summary>
        Dictionary<Guid, ItemProvider> LoadedProviders;
        /// <summary>
        /// Distinct keys of every non-child dependency of loaded items, whether or not those
        /// dependencies are themselves loaded.
        /// </summary>
        List<string> m_allDependencies;
        /// <summary>
        /// Keys already placed as a dependency node during Compile; a later reference to the same
        /// key becomes a circular node and is not expanded again.
        /// </summary>
        List<string> MappedDependencies;

        /// <summary>
        /// Sequential ids for ToJSON elements; never reset, so ids keep rising across calls.
        /// </summary>
        private int counter = 0;

        public QueueItemGraph()
        {
            LoadedItems = new Dictionary<string, LoadedItem>();
            LoadedProviders = new Dictionary<Guid, ItemProvider>();
            MappedDependencies = new List<string>();
            m_allDependencies = new List<string>();
        }

        private static XmlDocument mindMapXml
        {
            get
            {
                // A fresh document on every read, so each ToMindmap result is independent; single
                // quotes become double quotes before parsing.
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(@"<?xml version='1.0' encoding='utf-8'?>
                      <map name='Courier' document_type='BLUMIND' editor_version='1.2.16.16392'>
                        <info />
                        <layout>MIND_MAP</layout>
                        <attributes>
                          <item name='editor_show_sidebar'>False</item>
                        </attributes>
                        <style>
                          <back_color>White</back_color>
                          <fore_color>Black</fore_color>
                          <line_color>LightSlateGray</line_color>
                          <border_color>SlateGray</border_color>
                          <node_back_color>White</node_back_color>
                          <node_fore_color>Black</node_fore_color>
                          <select_color>RoyalBlue</select_color>
                          <hover_color>MediumSlateBlue</hover_color>
                          <link_line_color>Green</link_line_color>
                        </style>
                        <nodes>
                          <node text='Courier Deployment'/>
                        </nodes>
                      </map>".Replace("'", "\""));
                return xml;
            }
        }

        private string jsonEL
        {
            get
            {
                // <% and %> stand for braces and are turned into { and } by ToJSON after
                // formatting, because literal braces would clash with the {0}–{2} slots of
                // String.Format.
                string json_element = @"<%
                        id: '{0}',
                        name: '{1}',
                        data: <% %>,
                        children: [
                              {2}          
                        ]
                    %>";
                return json_element;
            }
        }

        public List<Item> AllItems()
        {
            List<Item> all = new List<Item>();
            foreach (LoadedItem li in LoadedItems.Values)
            {
                if (!li.Skip)
                    all.Add(li.Item);
            }
            return all;
        }

        public List<ItemProvider> AllProviders()
        {
            List<ItemProvider> all = new List<ItemProvider>();
            foreach (var ip in LoadedProviders.Values)
                all.Add(ip);
            return all;
        }

        /// <summary>
        /// The dependency flags must be set before picking the top-level items, and circular nodes
        /// can only be resolved once the whole tree exists, because that XPath looks at ancestors.
        /// </summary>
        public void Compile()
        {
            GraphXml = new XmlDocument();
            XmlNode root = XmlHelper.addTextNode(GraphXml, "graph", "");
            GraphXml.AppendChild(root);

            cleanup_markLoadedItemsAsDependencies();
            List<LoadedItem> initialItems = LoadedItems.Values.Where(x => !x.IsDependency).ToList();
            foreach (LoadedItem li in initialItems)
                AddToXmlGraph(root, li, false, GraphXml);

            // Example: R→A→B→A places a circular A under B; it is marked processed so it cannot
            // block B, which then becomes ready before A and R.
            cleanup_markCircularDependencies();
        }

        /// <summary>
        /// Circular nodes count too; they reach "1" only through that cleanup or through a
        /// MarkAsProcessed on the same key.
        /// </summary>
        public bool Completed()
        {
            string xpath = "//item [@isProcessed != 1]";
            return (GraphXml.SelectNodes(xpath).Count == 0);
        }

        public int CountAll()
        {
            string xpath = "//item";
            return GraphXml.SelectNodes(xpath).Count;
        }

        public int CountProcessed()
        {
            // CountAll includes circular copies, so compare this count with CountUnique rather
            // than CountAll.
            string xpath = "//item [@isProcessed = 1 and @isCircular != 1]";
            return GraphXml.SelectNodes(xpath).Count;
        }

        public int CountUnique()
        {
            string xpath = "//item [@isCircular != 1]";
            return GraphXml.SelectNodes(xpath).Count;
        }

        /// <summary>
        /// Returns a blank LoadedItem (null Item, all flags false) instead of null when the key is
        /// not loaded.
        /// </summary>
        public LoadedItem GetItem(ItemIdentifier id)
        {
            if (LoadedItems.ContainsKey(id.uniqueKey().Trim()))
                return LoadedItems[id.uniqueKey()];
            else
                return new LoadedItem();
        }

        public List<LoadedItem> ItemsReadyForPostProcessing()
        {
            List<LoadedItem> needsPostProcessing = new List<LoadedItem>();

            // Circular copies are excluded, so a key is reported through its non-circular node.
            string xpath = @"//item [
                          @needsPostProcessing = 1
                        and
                          @isCircular = 0
                      ]";

            foreach (XmlNode xn in GraphXml.SelectNodes(xpath))
            {
                string uniqueKey = xn.Attributes["key"].Value;
                if (LoadedItems.ContainsKey(uniqueKey))
                {
                    LoadedItem li = LoadedItems[uniqueKey];
                    if (!li.Skip)
                        needsPostProcessing.Add(li);
                }
            }

            return needsPostProcessing;
        }

        public List<LoadedItem> ItemsReadyForProcessing()
        {
            List<LoadedItem> readyToProcess = new List<LoadedItem>();

            // Example: R needs A and B, and both need C. The second C is circular and stays "0",
            // so only the first C is ready; marking C updates both copies, which frees A and B.
            string xpath = @"//item [
                          @isProcessed = 0
                        and
                          @isCircular = 0
                        and
                          (        
                          not(.//item) 
                        or 
                          not( .//item [@isProcessed = 0])
                          )
                      ]";

            foreach (XmlNode xn in GraphXml.SelectNodes(xpath))
            {
                string uniqueKey = xn.Attributes["key"].Value;
                if (LoadedItems.ContainsKey(uniqueKey))
                {
                    LoadedItem li = LoadedItems[uniqueKey];
                    // A record whose IsProcessed is already set through its public setter is
                    // synced into the XML instead of returned, so it is not selected again.
                    if (!li.IsProcessed)
                        readyToProcess.Add(li);
                    else
                        MarkAsProcessed(uniqueKey);
                }
            }

            return readyToProcess;
        }

        public void Load(Item item)
        {
            string uniqueKey = item.ItemId.uniqueKey().Trim();
            // A repeated Load of the same key changes nothing: not the item, not its dependencies,
            // not its provider.
            if (!LoadedItems.ContainsKey(uniqueKey))
            {
                var li = new LoadedItem();
                li.Item = item;
                li.IsProcessed = false;
                li.NeedsPostProcessing = false;
                li.UniqueKey = uniqueKey;
                li.Dependencies = new List<string>();
                li.Skip = false;

                if (!LoadedProviders.ContainsKey(item.Provider.Id))
                    LoadedProviders.Add(item.Provider.Id, item.Provider);

                foreach (Dependency d in item.Dependencies)
                {
                    // Child dependencies are skipped, so they never shape the tree or the
                    // processing order.
                    if (!d.IsChild)
                    {
                        string dependencyKey = d.ItemId.uniqueKey().Trim();

                        // Self-references are dropped, so an item is not recorded as its own
                        // dependency.
                        if (dependencyKey != uniqueKey)
                        {
                            if (!m_allDependencies.Contains(dependencyKey))
                                m_allDependencies.Add(dependencyKey);
                            li.Dependencies.Add(dependencyKey);
                        }
                    }
                }

                LoadedItems.Add(uniqueKey, li);
            }

        }

        public void MarkAsProcessed(ItemIdentifier itemId)
        {
            MarkAsProcessed(itemId.uniqueKey());
        }

        public void MarkForPostProcessing(ItemIdentifier itemId, bool status)
        {
            MarkForPostProcessing(itemId.uniqueKey(), status);
        }

        /// <summary>
        /// Changes every node with this key, including circular copies.
        /// </summary>
        public void MarkForPostProcessing(string uniqueKey, bool status)
        {
            int val = status ? 1 : 0;

            string xpath = "//item [@key = '" + uniqueKey + "']";
            foreach (XmlNode xn in GraphXml.SelectNodes(xpath))
            {
                xn.Attributes["needsPostProcessing"].Value = val.ToString();
            }
        }

        /// <summary>
        /// True only when no item needs post-processing, and for an empty graph.
        /// </summary>
        public bool PostProcessingCompleted()
        {
            string xpath = "//item [@needsPostProcessing = 1]";
            return (GraphXml.SelectNodes(xpath).Count == 0);
        }

        /// <summary>
        /// Deletes each node with this key along with its nested dependency nodes; LoadedItems is
        /// untouched, so AllItems still returns the item.
        /// </summary>
        public void Remove(ItemIdentifier itemId)
        {
            Remove(itemId.uniqueKey());
        }

        /// <summary>
        /// Looks up the key as given, without the Trim that Load applies.
        /// </summary>
        public void Skip(ItemIdentifier itemId)
        {
            if (LoadedItems.ContainsKey(itemId.uniqueKey()))
            {
                LoadedItems[itemId.uniqueKey()].Skip = true;
            }
        }

        /// <summary>
        /// New nodes hang under the template's single "Courier Deployment" node; each level of
        /// items gets its own "nodes" wrapper.
        /// </summary>
        public XmlDocument ToMindmap()
        {
            XmlDocument doc = mindMapXml;
            XmlNode root = doc.SelectSingleNode("//node");

            XmlNodeList initialItems = GraphXml.SelectNodes("/graph/item");
            AddMindMapNode(ref root, initialItems, doc);
            return doc;
        }

        /// <summary>
        /// Gives an object literal with unquoted keys and single-quoted strings, e.g. { id:
        /// '__root', name: 'Revision', data: { }, children: [ ... ] }.
        /// </summary>
        public string ToJSON()
        {
            XmlNodeList initialItems = GraphXml.SelectNodes("/graph/item");
            string json = JsonElements("__root", initialItems);
            string result = String.Format(jsonEL, "__root", "Revision", json).Replace("<%", "{").Replace("%>", "}");
            return result;
        }

        public XmlDocument ToXml()
        {
            return GraphXml;
        }

        /// <summary>
        /// Recurses through nested item nodes. Every element is followed by a comma and the
        /// trailing one is trimmed off; an empty list yields "".
        /// </summary>
        private string JsonElements(string root_id, XmlNodeList items)
        {
            if (items.Count > 0)
            {
                string result = "";

                foreach (XmlNode xn in items)
                {
                    var name = xn.Attributes["name"].Value;
                    var type = xn.Attributes["type"].Value;
                    var key = xn.Attributes["key"].Value;
                    string children = "";

                    if (xn.HasChildNodes)
                    {
                        XmlNodeList childItems = xn.SelectNodes("./item");
                        children = JsonElements(key, childItems);
                    }

                    // Quotes are stripped so a name cannot end the single-quoted string, e.g. type
                    // Document and name Bob's give 'Document:Bobs'.
                    result = result + String.Format(jsonEL, counter.ToString(), type + ":" + name.Replace("'", "").Replace("\"", ""), children) + ",";
                    counter++;
                }

                return result.Trim(new char[] { ',' });
            }
            else
                return "";
        }

        /// <summary>
        /// Adds a "nodes" container only when there are items, so leaf nodes get no empty wrapper.
        /// </summary>
        private void AddMindMapNode(ref XmlNode root, XmlNodeList items, XmlDocument doc)
        {
            if (items.Count > 0)
            {
                XmlNode rootChildren = XmlHelper.addTextNode(doc, "nodes", "");
                root.AppendChild(rootChildren);

                foreach (XmlNode xn in items)
                {
                    var name = xn.Attributes["name"].Value;
                    var type = xn.Attributes["type"].Value;

                    XmlNode thisNode = XmlHelper.addTextNode(doc, "node", "");
                    thisNode.Attributes.Append(XmlHelper.addAttribute(doc, "text", type + ": " + name));

                    rootChildren.AppendChild(thisNode);

                    if (xn.HasChildNodes)
                    {
                        XmlNodeList childItems = xn.SelectNodes("./item");
                        AddMindMapNode(ref thisNode, childItems, doc);
                    }
                }
            }
        }

        private void AddToXmlGraph(XmlNode root, LoadedItem item, bool circularReference, XmlDocument xd)
        {
            XmlNode itemXml = createItemXml(item, circularReference, xd);
            populateXmlDependencies(ref itemXml, item, circularReference, xd);
            root.AppendChild(itemXml);
        }

        /// <summary>
        /// Only circular nodes that repeat an ancestor's key (true cycles) are closed here. Shared
        /// dependencies flagged circular stay unprocessed until their key is marked.
        /// </summary>
        private void cleanup_markCircularDependencies()
        {
            string xpath = "//item [@isCircular = 1 and @key = ancestor::item/@key]";
            foreach (XmlNode xn in GraphXml.SelectNodes(xpath))
                xn.Attributes["isProcessed"].Value = "1";
        }

        /// <summary>
        /// Writes into the shared LoadedItem objects; keys not loaded are ignored.
        /// </summary>
        private void cleanup_markLoadedItemsAsDependencies()
        {
            LoadedItem li;
            foreach (string key in m_allDependencies)
            {
                if (LoadedItems.ContainsKey(key))
                {
                    li = LoadedItems[key];
                    li.IsDependency = true;
                    LoadedItems[key] = li;
                }
            }
        }

        private XmlNode createItemXml(LoadedItem item, bool circular, XmlDocument xd)
        {
            string uKey = item.UniqueKey;
            string pId = item.Item.ItemId.ProviderId.ToString();
            string id = item.Item.ItemId.Id;
            string name = item.Item.Name;
            // type is the runtime class name of the item, not a provider value.
            string type = item.Item.GetType().Name;
            int isProcessed = item.IsProcessed ? 1 : 0;
            int isPostProcessed = item.NeedsPostProcessing ? 1 : 0;
            int isDependency = item.IsDependency ? 1 : 0;
            int isCircular = circular ? 1 : 0;

            XmlNode items = XmlHelper.addTextNode(xd, "item", "");
            items.Attributes.Append(XmlHelper.addAttribute(xd, "isProcessed", isProcessed.ToString()));
            items.Attributes.Append(XmlHelper.addAttribute(xd, "isDependency", isDependency.ToString()));
            items.Attributes.Append(XmlHelper.addAttribute(xd, "isCircular", isCircular.ToString()));
            items.Attributes.Append(XmlHelper.addAttribute(xd, "needsPostProcessing", isPostProcessed.ToString()));
            items.Attributes.Append(XmlHelper.addAttribute(xd, "key", uKey));
            items.Attributes.Append(XmlHelper.addAttribute(xd, "name", name));
            items.Attributes.Append(XmlHelper.addAttribute(xd, "type", type));

            return items;
        }

        private void MarkAsProcessed(string uniqueKey)
        {
            string xpath = "//item [@key = '" + uniqueKey + "']";
            foreach (XmlNode xn in GraphXml.SelectNodes(xpath))
            {
                xn.Attributes["isProcessed"].Value = "1";
            }
        }

        /// <summary>
        /// A node created as circular gets no children, which is what stops cycles from recursing
        /// forever.
        /// </summary>
        private void populateXmlDependencies(ref XmlNode xml, LoadedItem li, bool circularReference, XmlDocument xd)
        {

            string uKey = li.UniqueKey;
            Item i = li.Item;

            if (!circularReference)
            {
                foreach (Dependency d in i.Dependencies)
                {
                    if (!d.IsChild)
                    {
                        string dKey = d.ItemId.uniqueKey();
                        if (LoadedItems.ContainsKey(dKey))
                        {
                            bool circular = false;
                            // Any second reference to a key is flagged circular, whether it forms
                            // a real cycle or comes from a shared dependency.
                            if (MappedDependencies.Contains(dKey))
                                circular = true;
                            else
                                MappedDependencies.Add(dKey);

                            LoadedItem l = LoadedItems[dKey];
                            // Changes the shared record after the top-level items were chosen, so
                            // it affects only later attribute values.
                            l.IsDependency = true;
                            XmlNode x = createItemXml(l, circular, xd);
                            populateXmlDependencies(ref x, l, circular, xd);
                            xml.AppendChild(x);
                        }
                    }
                }
            }
        }

        private void Remove(string uniqueKey)
        {
            string xpath = "//item [@key = '" + uniqueKey + "']";
            foreach (XmlNode xn in GraphXml.SelectNodes(xpath))
            {
                if (xn.ParentNode != null)
                    xn.ParentNode.RemoveChild(xn);
            }
        }

        /// <summary>
        /// Afterwards any method that reaches these fields throws NullReferenceException;
        /// LoadedProviders stays set.
        /// </summary>
        public void Dispose()
        {
            LoadedItems = null;
            MappedDependencies = null;
            m_allDependencies = null;
            GraphXml = null;
        }
    }
}
