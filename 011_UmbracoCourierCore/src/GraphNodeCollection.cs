using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Graph nodes are keyed by their item identifier using ItemIdentifier.IdComparer. As with any
    /// KeyedCollection, adding a second node with an equal key throws.
    /// </summary>
    internal class GraphNodeCollection : KeyedCollection<ItemIdentifier, DependencyGraph.GraphNode>
    {
        private bool _isCompiled;

        public GraphNodeCollection()
            : base(ItemIdentifier.IdComparer)
        {
        }

        protected override ItemIdentifier GetKeyForItem(DependencyGraph.GraphNode node)
        {
            return node.ItemId;
        }

        public bool IsComplete()
        {
            // Returns true for an empty collection, because All has nothing to check.
            return this.All(x => x.IsProcessed);
        }

        internal ItemIdentifier[] UniqueIds()
        {
            // Distinct uses the default equality of ItemIdentifier, not the IdComparer given to
            // the collection.
            return this.Select(x => x.ItemId).Distinct().ToArray();
        }

        public int CountProcessed()
        {
            return this.Count(x => x.IsProcessed);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when no node has this id. The same holds for
        /// MarkAsSkipped and MarkAsProcessed.
        /// </summary>
        public void MarkForPostProcessing(ItemIdentifier id, bool status)
        {
            this[id].NeedsPostProcessing = status;
        }

        /// <summary>
        /// A skipped node also counts as processed, so it no longer blocks IsComplete or other
        /// nodes' readiness. It is also left out of ItemsReadyForPostProcessing.
        /// </summary>
        public void MarkAsSkipped(ItemIdentifier id)
        {
            var item = this[id];
            item.Skip = true;
            item.IsProcessed = true;
        }

        public List<DependencyGraph.GraphNode> ItemsReadyForPostProcessing()
        {
            return this.Where(x => x.NeedsPostProcessing && x.Skip == false).ToList();
        }

        /// <summary>
        /// A node is ready when it is unprocessed and one of these holds: it has no descendents;
        /// all its descendents are processed or awaiting post-processing; or it is not circular
        /// itself and all its descendents are circular.
        /// </summary>
        public List<DependencyGraph.GraphNode> ItemsReadyForProcessing()
        {
            //get all items that have not been processed and all of their descendents are processed or need post processing
            //or all of their descendents are circular
            return this.Where(graphNode =>
            {
                //means that this item has already been processed
                if (graphNode.IsProcessed)
                    return false;

                //get all descendents
                var descendents = graphNode.Descendents();
                //if the item has no deps then it is ready to process
                if (descendents.Count == 0)
                    return true;

                //if all processed or post processing
                if (descendents.All(d => d.IsProcessed || d.NeedsPostProcessing))
                {
                    return true;
                }
                //if not all processed, then check if this item is a source of circular dependencies
                if (graphNode.IsCircular == false)
                {
                    //if this item's depdenents are all circular dependencies
                    if (descendents.All(d => d.IsCircular))
                    {
                        return true;
                    }
                }

                return false;
            }).ToList();
        }


        public void MarkAsProcessed(ItemIdentifier id)
        {
            this[id].IsProcessed = true;
        }

        /// <summary>
        /// Asks every node to compile its descendent list. Throws when the compiled flag is already
        /// set.
        /// </summary>
        public void Compile()
        {
            if (_isCompiled)
                throw new InvalidOperationException("The collection is already compiled");

            foreach (var node in this)
                node.CompileDescendents();
        }
    }
}
