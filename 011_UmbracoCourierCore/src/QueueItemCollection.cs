/*
 * Keeps a set of queue items keyed by each identifier's UniqueKey and records whether each has
 * been processed. Add inserts only identifiers not yet present, as unprocessed, so repeated adds
 * and dependency ranges never reset a processed flag. MarkAsProcess adds if needed and then sets
 * the flag, while Completed, Processed and ItemsForProcessing read the flags back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.Core
{
    public class QueueItemCollection : System.Collections.Generic.Dictionary<string, QueueItem>
    {

        public void Add(ItemIdentifier itemId)
        {
            // Duplicates are skipped quietly, where the base Dictionary.Add would throw on an
            // existing key.
            if (!Exists(itemId))
            {
                var newItem = new QueueItem(itemId);
                newItem.IsProcessed = false;

                this.Add(itemId.UniqueKey(), newItem);
            }
        }

        public void AddDependencyRange(List<Dependency> dependencies)
        {
            foreach (var dependency in dependencies)
            {
                this.Add(dependency.ItemId);
            }
        }

        public bool Completed()
        {
            // Also true for an empty collection, since no unprocessed item remains.
            return this.Values.Where(x => !x.IsProcessed).Count() == 0;
        }

        public bool Exists(ItemIdentifier itemId)
        {
            if(this.ContainsKey(itemId.UniqueKey()))
            {
                return true;
            }
            return false;
        }

        public List<QueueItem> ItemsForProcessing(Guid providerId)
        {
            return this.Values.Where(x => x.ProviderId == providerId && x.IsProcessed == false).ToList();
        }

        public void MarkAsProcess(ItemIdentifier itemId)
        {
            // Adding first makes sure the indexer below finds the key, and an item already present
            // keeps its entry and is only flagged.
            this.Add(itemId);
            this[itemId.UniqueKey()].IsProcessed = true;
        }

        public bool Processed(ItemIdentifier itemId)
        {
            // An unknown identifier gives null here, so Processed reports false instead of
            // throwing.
            var queueItem = this.getWithKey(itemId);

            if (queueItem != null && queueItem.IsProcessed)
            {
                return true;
            }

            return false;
        }

        private QueueItem getWithKey(ItemIdentifier itemId)
        {
            var key = itemId.UniqueKey();

            if (ContainsKey(key))
            {
                return this[key];
            }

            return null;
        }
    }
}
