/*
 * Builds a revision's item graph in one of two ways: from live items through Load, or from a saved
 * ToXml document through Compile(XmlDocument). Load alone marks no cycles; Compile does, and
 * Compile(XmlDocument) calls it itself. Nodes hold only dependency keys and resolve them through
 * the graph's collection, so keys naming items outside the graph drop out of walks and exports.
 * Processing calls such as MarkAsProcessed, Skip and Filter change node state in that collection.
 * ToMindmap and ToJSON start from Roots, so they leave out nodes that are reached only through
 * cycles nothing else depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// The dependency graph of a revision: one node per item, edges to the items it depends on.
    /// Items are processed dependencies first. In a cycle, the node reached again by the
    /// depth-first walk (the target of the back edge) is marked circular, and that back edge is
    /// not followed when descendents are collected, so every cycle is broken once and the
    /// processing queue always completes.
    /// </summary>
    public class DependencyGraph
    {
        /// <summary>
        /// Used with _providers to find a provider for nodes that carry no item (see AllProviders).
        /// </summary>
        private readonly ExecutionContext _context;
        private readonly ItemProviderCollection _providers;
        /// <summary>
        /// When true, Load computes each hash up front; otherwise GraphNode.Hash reads it from the
        /// item on first use.
        /// </summary>
        private readonly bool _generateHashes;
        /// <summary>
        /// Keyed by item id; every processing call below hands its work to this collection.
        /// </summary>
        private readonly GraphNodeCollection _nodes = new GraphNodeCollection();

        public DependencyGraph(ExecutionContext ctx, ItemProviderCollection providers, bool generateHashes)
        {
            _context = ctx;
            _providers = providers;
            _generateHashes = generateHashes;
        }

        /// <summary>
        /// Adds a node for the item; a second load of the same id is ignored. Child dependencies
        /// and dependencies on the item itself are not edges.
        /// </summary>
        public void Load(Item item)
        {
            // A null item or id gives no node. The first item loaded for an id wins, and later
            // items with that id are dropped along with their dependencies.
            if (item == null || item.ItemId == null || _nodes.Contains(item.ItemId))
                return;

            // IsDependency starts from the item's own type; Compile also sets it on any node that
            // another node depends on.
            var node = new GraphNode(this)
            {
                ItemId = item.ItemId,
                Name = item.Name,
                ReferenceItem = item,
                TypeName = item.GetType().Name,
                IsDependency = item.ItemType == ItemType.Dependency
            };
            node.SetDependencies(item);
            if (_generateHashes)
                node.Hash = item.GetHash();
            _nodes.Add(node);
        }

        /// <summary>
        /// Marks the dependency and circular nodes and computes each node's descendents.
        /// </summary>
        public void Compile()
        {
            // Clearing IsCircular and BackEdges here lets Compile run again without keeping marks
            // from an earlier walk. IsDependency is only ever set true here, so a mark made by
            // Load or by a previous compile stays.
            foreach (var node in _nodes)
            {
                foreach (var key in node.DependencyKeys)
                {
                    if (_nodes.Contains(key))
                        _nodes[key].IsDependency = true;
                }
                node.IsCircular = false;
                node.BackEdges.Clear();
            }

            // depth-first walk from the roots, then from whatever only cycles reach
            var state = new Dictionary<GraphNode, int>(); // 1 = on the path, 2 = done
            // Walk returns at once for nodes it has already seen, so the second sequence only
            // starts walks at nodes no root reaches. Example: with A→B→C→A and nothing else, Roots
            // is empty and the walk starts at the first node in the collection.
            foreach (var root in Roots().Concat(_nodes))
                Walk(root, state);

            // The collection's own compile runs last, once every IsDependency, IsCircular and
            // BackEdges value is final.
            _nodes.Compile();
        }

        /// <summary>
        /// Depth-first walk with an explicit stack of node and enumerator pairs, so each node
        /// resumes at its next dependency. The state map holds 1 while a node is on the current
        /// path and 2 once all its dependencies are done.
        /// </summary>
        private void Walk(GraphNode start, Dictionary<GraphNode, int> state)
        {
            if (state.ContainsKey(start))
                return;
            // iterative, so deep chains do not overflow the stack
            var stack = new Stack<KeyValuePair<GraphNode, IEnumerator<GraphNode>>>();
            state[start] = 1;
            stack.Push(new KeyValuePair<GraphNode, IEnumerator<GraphNode>>(start, Dependencies(start).GetEnumerator()));
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                // An exhausted enumerator means every dependency of this node has been visited, so
                // the node leaves the path as done.
                if (!top.Value.MoveNext())
                {
                    state[top.Key] = 2;
                    stack.Pop();
                    continue;
                }
                var next = top.Value.Current;
                int s;
                // An unseen dependency goes on the path, and the walk continues from its first
                // dependency.
                if (!state.TryGetValue(next, out s))
                {
                    state[next] = 1;
                    stack.Push(new KeyValuePair<GraphNode, IEnumerator<GraphNode>>(next, Dependencies(next).GetEnumerator()));
                }
                else if (s == 1)
                {
                    // back edge: next is already on the path
                    next.IsCircular = true;
                    // The edge is recorded on its source. A dependency already marked done is a
                    // shared dependency, not a cycle, and is ignored. For A→B→C→A walked from A,
                    // C's edge to A is found here: A becomes circular and C.BackEdges holds A.
                    top.Key.BackEdges.Add(next);
                }
            }
        }

        /// <summary>
        /// Rebuilds the nodes (without items) from the output of ToXml, then compiles.
        /// </summary>
        public void Compile(XmlDocument doc, ExecutionContext ctx)
        {
            // Only item elements under the graph root are read. The isCircular and provider
            // attributes that ToXml writes are not read back; circularity is recomputed by
            // Compile.
            foreach (XmlNode x in doc.SelectNodes("/graph/item"))
            {
                var id = new ItemIdentifier(Attr(x, "key"));
                // As in Load, an id already in the graph keeps its existing node.
                if (_nodes.Contains(id))
                    continue;
                // Nodes read back carry no ReferenceItem. A missing hash attribute leaves Hash
                // null, so it can be read from the item after SetReference. Each flag counts as
                // true only for the exact text "1".
                var node = new GraphNode(this)
                {
                    ItemId = id,
                    Name = Attr(x, "name"),
                    TypeName = Attr(x, "type"),
                    Hash = x.Attributes["hash"] == null ? null : Attr(x, "hash"),
                    IsDependency = Attr(x, "isDependency") == "1",
                    IsProcessed = Attr(x, "isProcessed") == "1",
                    NeedsPostProcessing = Attr(x, "needsPostProcessing") == "1",
                    Skip = Attr(x, "skip") == "1"
                };
                // Keys are added as written, without the filtering Load applies to duplicates,
                // self references and child dependencies.
                foreach (XmlNode d in x.SelectNodes("dependency"))
                    node.DependencyKeys.Add(new ItemIdentifier(Attr(d, "key")));
                _nodes.Add(node);
            }
            Compile();
        }

        private static string Attr(XmlNode x, string name)
        {
            // A missing attribute reads as empty text rather than null.
            return x.Attributes[name] == null ? "" : x.Attributes[name].Value;
        }

        public List<GraphNode> ItemsReadyForProcessing()
        {
            return _nodes.ItemsReadyForProcessing();
        }

        public List<GraphNode> ItemsReadyForPostProcessing()
        {
            return _nodes.ItemsReadyForPostProcessing();
        }

        /// <summary>
        /// Like the next three calls, this ignores a null id or an id the graph does not hold
        /// instead of failing.
        /// </summary>
        public void MarkAsProcessed(ItemIdentifier itemId)
        {
            if (itemId != null && _nodes.Contains(itemId))
                _nodes.MarkAsProcessed(itemId);
        }

        public void MarkForPostProcessing(ItemIdentifier itemId, bool status)
        {
            if (itemId != null && _nodes.Contains(itemId))
                _nodes.MarkForPostProcessing(itemId, status);
        }

        public void Skip(ItemIdentifier itemId)
        {
            if (itemId != null && _nodes.Contains(itemId))
                _nodes.MarkAsSkipped(itemId);
        }

        public void Filter(ItemIdentifierFilterCollection filter)
        {
            // Matching nodes are marked skipped, not removed; ToList takes the matches before any
            // node is marked.
            foreach (var node in _nodes.Where(n => filter.IsMatch(n.ItemId)).ToList())
                _nodes.MarkAsSkipped(node.ItemId);
        }

        public bool Completed()
        {
            return _nodes.IsComplete();
        }

        public IEnumerable<ItemProvider> AllProviders()
        {
            // One provider per provider id. A node's own item supplies it when present; otherwise
            // it is looked up in the collection with the execution context. A lookup that returns
            // null is not stored, so a later node with the same provider id tries again.
            var found = new Dictionary<Guid, ItemProvider>();
            foreach (var node in _nodes)
            {
                var providerId = node.ItemId.ProviderId;
                if (found.ContainsKey(providerId))
                    continue;
                var provider = node.ReferenceItem != null && node.ReferenceItem.Provider != null
                    ? node.ReferenceItem.Provider
                    : _providers.GetProvider(providerId, _context);
                if (provider != null)
                    found[providerId] = provider;
            }
            return found.Values.ToList();
        }

        public IEnumerable<GraphNode> All(Guid providerId)
        {
            // Returns a list copy of the matches, so the caller can change node state while
            // looping over it.
            return _nodes.Where(n => n.ItemId.ProviderId == providerId).ToList();
        }

        /// <summary>
        /// Stores the node's item on the graph's node of the same id.
        /// </summary>
        public void SetReference(GraphNode node)
        {
            // The argument may be a node from another graph; only its id and its item are used.
            if (node == null || !_nodes.Contains(node.ItemId))
                return;
            var own = _nodes[node.ItemId];
            own.ReferenceItem = node.ReferenceItem;
            // A node read from XML with no dependency elements takes its keys from the item. Keys
            // added here are not walked until Compile runs again.
            if (own.ReferenceItem != null && own.DependencyKeys.Count == 0)
                own.SetDependencies(own.ReferenceItem);
        }

        public int CountUnique()
        {
            return _nodes.Count;
        }

        /// <summary>
        /// Flat form: one item element per node with its dependency keys (read back by Compile).
        /// </summary>
        public XmlDocument ToXml()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("graph"));
            foreach (var node in _nodes)
            {
                var item = root.AppendChild(doc.CreateElement("item"));
                item.Attributes.Append(doc.addAttribute("key", node.ItemId.ToString()));
                item.Attributes.Append(doc.addAttribute("name", node.Name ?? ""));
                item.Attributes.Append(doc.addAttribute("type", TypeName(node)));
                item.Attributes.Append(doc.addAttribute("provider", node.ItemId.ProviderId.ToString()));
                if (node.Hash != null)
                    item.Attributes.Append(doc.addAttribute("hash", node.Hash));
                item.Attributes.Append(doc.addAttribute("isDependency", node.IsDependency ? "1" : "0"));
                item.Attributes.Append(doc.addAttribute("isCircular", node.IsCircular ? "1" : "0"));
                item.Attributes.Append(doc.addAttribute("isProcessed", node.IsProcessed ? "1" : "0"));
                item.Attributes.Append(doc.addAttribute("needsPostProcessing", node.NeedsPostProcessing ? "1" : "0"));
                item.Attributes.Append(doc.addAttribute("skip", node.Skip ? "1" : "0"));
                // Every kept key is written, including keys of items that are not in the graph.
                foreach (var key in node.DependencyKeys)
                {
                    var dependency = item.AppendChild(doc.CreateElement("dependency"));
                    dependency.Attributes.Append(doc.addAttribute("key", key.ToString()));
                }
            }
            return doc;
        }

        /// <summary>
        /// Mind map (.bmd): the nodes nothing depends on at the top, their dependencies below; a
        /// key repeated on the path ends the branch.
        /// </summary>
        public XmlDocument ToMindmap()
        {
            var doc = mindMapXml;
            // "//node" matches the template's single Courier Deployment node first, so the tree
            // hangs under it.
            XmlNode root = doc.SelectSingleNode("//node");
            AddMindMapNodes(root, Roots().ToList(), doc, new HashSet<GraphNode>());
            return doc;
        }

        /// <summary>
        /// path holds the nodes on the current branch. A dependency already on it is filtered out,
        /// which ends the branch at a cycle. A node shared by two parents is written under each of
        /// them.
        /// </summary>
        private void AddMindMapNodes(XmlNode parent, List<GraphNode> nodes, XmlDocument doc, HashSet<GraphNode> path)
        {
            if (nodes.Count == 0)
                return;
            // The nodes element is added only when there is at least one child to put in it.
            var children = parent.AppendChild(doc.addTextNode("nodes", ""));
            foreach (var node in nodes)
            {
                var x = children.AppendChild(doc.addTextNode("node", ""));
                x.Attributes.Append(doc.addAttribute("text", TypeName(node) + ": " + node.Name));
                if (path.Add(node))
                {
                    AddMindMapNodes(x, Dependencies(node).Where(d => !path.Contains(d)).ToList(), doc, path);
                    path.Remove(node);
                }
            }
        }

        /// <summary>
        /// The graph as a JSON tree (id, name, data, children), rooted at "__root".
        /// </summary>
        public string ToJSON()
        {
            // Each node gets its id after its children are written, so children get lower numbers:
            // a root R with one dependency D gives D the id 0 and R the id 1.
            var counter = 0;
            var json = JsonElements(Roots().ToList(), new HashSet<GraphNode>(), ref counter);
            // The markers become braces only after String.Format has filled in every element.
            return String.Format(jsonEL, "__root", "Revision", json).Replace("<%", "{").Replace("%>", "}");
        }

        private string JsonElements(List<GraphNode> nodes, HashSet<GraphNode> path, ref int counter)
        {
            var result = new List<string>();
            foreach (var node in nodes)
            {
                var children = "";
                if (path.Add(node))
                {
                    children = JsonElements(Dependencies(node).Where(d => !path.Contains(d)).ToList(), path, ref counter);
                    path.Remove(node);
                }
                // Quotes are removed because the template wraps the name in single quotes.
                var name = (TypeName(node) + ":" + node.Name).Replace("'", "").Replace("\"", "");
                result.Add(String.Format(jsonEL, counter.ToString(), name, children));
                counter++;
            }
            return string.Join(",", result);
        }

        /// <summary>
        /// Braces are written as markers because String.Format reads braces as placeholders.
        /// </summary>
        private const string jsonEL = @"<%
                        id: '{0}',
                        name: '{1}',
                        data: <% %>,
                        children: [
                              {2}
                        ]
                    %>";

        /// <summary>
        /// A fresh document on every read, so each export starts from the bare template.
        /// </summary>
        private static XmlDocument mindMapXml
        {
            get
            {
                XmlDocument xml = new XmlDocument();
                // The template uses single quotes inside the verbatim string; they become double
                // quotes before parsing.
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

        private static string TypeName(GraphNode node)
        {
            // The live item's runtime type wins; nodes read back from XML fall back to the stored
            // name.
            return node.ReferenceItem != null ? node.ReferenceItem.GetType().Name : node.TypeName ?? "";
        }

        /// <summary>
        /// The nodes (of this graph) that the node depends on.
        /// </summary>
        private IEnumerable<GraphNode> Dependencies(GraphNode node)
        {
            foreach (var key in node.DependencyKeys)
            {
                // Keys naming items outside the graph yield nothing, so they never act as edges in
                // walks, descendents or exports.
                if (_nodes.Contains(key))
                    yield return _nodes[key];
            }
        }

        /// <summary>
        /// The nodes that no other node depends on.
        /// </summary>
        private IEnumerable<GraphNode> Roots()
        {
            // Keys are compared with IdComparer. Nodes in a cycle depend on each other, so none of
            // them is ever a root.
            var dependedOn = new HashSet<ItemIdentifier>(_nodes.SelectMany(n => n.DependencyKeys), ItemIdentifier.IdComparer);
            return _nodes.Where(n => !dependedOn.Contains(n.ItemId));
        }

        /// <summary>
        /// A node of the graph.
        /// </summary>
        public class GraphNode
        {
            /// <summary>
            /// Lets the node resolve its dependency keys through the owning graph's collection.
            /// </summary>
            private readonly DependencyGraph _graph;
            private string _hash;
            /// <summary>
            /// Cached result of CompileDescendents; Descendents fills it on first use only.
            /// </summary>
            private List<GraphNode> _reachable;

            internal GraphNode(DependencyGraph graph)
            {
                _graph = graph;
                DependencyKeys = new List<ItemIdentifier>();
                BackEdges = new HashSet<GraphNode>();
            }

            public ItemIdentifier ItemId { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Without generated hashes, read from the item on first use.
            /// </summary>
            public string Hash
            {
                get
                {
                    if (_hash == null && ReferenceItem != null)
                        _hash = ReferenceItem.GetHash();
                    return _hash;
                }
                set { _hash = value; }
            }

            public bool IsDependency { get; set; }
            public bool IsProcessed { get; set; }
            public bool IsCircular { get; set; }
            public bool NeedsPostProcessing { get; set; }
            public bool Skip { get; set; }
            public Item ReferenceItem { get; set; }

            internal List<ItemIdentifier> DependencyKeys { get; private set; }

            /// <summary>
            /// The item's type name (kept for nodes read back from XML).
            /// </summary>
            internal string TypeName { get; set; }

            /// <summary>
            /// Dependencies that close a cycle; not followed for descendents.
            /// </summary>
            internal HashSet<GraphNode> BackEdges { get; private set; }

            internal void SetDependencies(Item item)
            {
                // Example: dependencies X, X, the item itself and a child Y leave just X.
                DependencyKeys.Clear();
                if (item.Dependencies == null)
                    return;
                foreach (Dependency d in item.Dependencies)
                {
                    if (d == null || d.IsChild || d.ItemId == null)
                        continue;
                    if (ItemIdentifier.IdComparer.Equals(d.ItemId, ItemId))
                        continue;
                    if (!DependencyKeys.Contains(d.ItemId, ItemIdentifier.IdComparer))
                        DependencyKeys.Add(d.ItemId);
                }
            }

            /// <summary>
            /// The unprocessed nodes this node depends on, directly or through others.
            /// </summary>
            public List<GraphNode> Descendents()
            {
                if (_reachable == null)
                    CompileDescendents();
                // Filtering on IsProcessed at each call lets the list shrink as nodes are
                // processed, without collecting again.
                return _reachable.Where(n => !n.IsProcessed).ToList();
            }

            public void CompileDescendents()
            {
                // Seeding seen with this node keeps it out of its own list, even when a cycle
                // leads back to it.
                var seen = new HashSet<GraphNode> { this };
                var result = new List<GraphNode>();
                var todo = new Stack<GraphNode>();
                todo.Push(this);
                while (todo.Count > 0)
                {
                    var current = todo.Pop();
                    foreach (var next in _graph.Dependencies(current))
                    {
                        // Back edges found by Compile are not followed. For A→B→C→A with C's edge
                        // to A as the back edge, A gets B and C, B gets only C, and C gets
                        // nothing, so C has no unprocessed descendents.
                        if (current.BackEdges.Contains(next) || !seen.Add(next))
                            continue;
                        result.Add(next);
                        todo.Push(next);
                    }
                }
                _reachable = result;
            }
        }
    }
}
