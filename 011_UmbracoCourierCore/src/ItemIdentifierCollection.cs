/*
 * Tracks a queue of item identifiers with one entry per ItemIdentifier, each carrying a Processed
 * flag, a type and dependency levels. Every Add variant ignores an identifier that is already
 * present, so the first registration's type and levels are kept. Callers fetch unprocessed entries
 * per provider, mark them processed, and check Completed to see when the queue is drained. Items
 * can also be loaded from an XML list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core.Enums;
using System.IO;

namespace Umbraco.Courier.Core
{
    public class ItemIdentifierCollection : KeyedCollection<ItemIdentifier, QueuedItemIdentifier>
    {
        protected override ItemIdentifier GetKeyForItem(QueuedItemIdentifier item)
        {
            // KeyedCollection indexes entries by this value, so Contains(itemId) and the indexer
            // go through ItemIdentifier equality.
            return item.ItemId;
        }

        /// <summary>
        /// Will return the count of all items
        /// </summary>
        public int GetTotalItems()
        {
            return this.Count;
        }

        public void Add(ItemIdentifier itemId)
        {
            // Defaults to ItemType.Item and the largest int as MaxDependencyLevel.
            Add(itemId, ItemType.Item);
        }

        public void Add(ItemIdentifier itemId, ItemType queuedItemType)
        {
            Add(itemId, queuedItemType, Int32.MaxValue);
        }

        public void AddDependency(ItemIdentifier itemId, int level, int maximumDependencyLevel)
        {
            if (Contains(itemId))
                return;
            // Unlike the plain Add, dependency entries also record the level at which they were
            // found.
            var item = new QueuedItemIdentifier(itemId, ItemType.Dependency) { Processed = false, Level = level, MaxDependencyLevel = maximumDependencyLevel };
            base.Add(item);
        }

        [Obsolete("This method is should not be used, the key for this collection is the item itself", false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Add(string key, QueuedItemIdentifier item)
        {
            // The key argument is ignored, and presence is checked against the item itself.
            if (Contains(item))
                return;

            base.Add(item);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is should not be used, the key for this collection is the item itself", false)]
        public void Add(ItemIdentifier itemId, QueuedItemIdentifier item)
        {
            if (Contains(itemId)) return;
            // Rejects an entry whose own ItemId differs from the supplied key, because the
            // collection keys each entry by its ItemId.
            if (item.ItemId != itemId)
                throw new InvalidOperationException("The itemId does not match the id of the item");
            base.Add(item);
        }

        public void Add(ItemIdentifier itemId, ItemType queuedItemType, int maximumDependencyLevel)
        {
            if (Contains(itemId)) return;

            QueuedItemIdentifier item = new QueuedItemIdentifier(itemId, queuedItemType) { Processed = false, MaxDependencyLevel = maximumDependencyLevel };
            base.Add(item);
        }

        public void AddDependencyRange(List<Dependency> dependencies, int dependencyLevel, int maximumDependencyLevel)
        {
            foreach (var d in dependencies)
            {
                AddDependency(d.ItemId, dependencyLevel, maximumDependencyLevel);
            }
        }

        public bool Completed()
        {
            // Returns true for an empty collection, since there are then no unprocessed entries.
            return this.Count(x => x.Processed == false) == 0;
        }

        public void MarkAsProcessed(ItemIdentifier itemId)
        {
            // Unknown identifiers are ignored rather than raising an error.
            if (!Contains(itemId))
                return;

            var item = base[itemId];

            item.Processed = true;
        }

        public bool Exists(ItemIdentifier itemId)
        {
            return Contains(itemId);
        }

        public List<QueuedItemIdentifier> ItemsForProcessing(Guid providerId)
        {
            var x = this.Where(s => s.ItemId.ProviderId == providerId && s.Processed == false);
            // Returns a snapshot list, so entries added afterwards are not in it.
            return x.ToList();
        }

        public void LoadFromXml(XmlDocument xd)
        {
            // Matches every item element at any depth. A missing id or providerId attribute
            // throws, as does a providerId that is not a valid Guid, and each entry gets the
            // default Item type.
            foreach (XmlNode n in xd.SelectNodes("//item"))
            {
                var id = n.Attributes["id"].Value;
                var providerId = new Guid(n.Attributes["providerId"].Value);
                this.Add(new ItemIdentifier(id, providerId));
            }
        }

        public void LoadFromXml(string filepath)
        {
            XmlDocument xd = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xd.XmlResolver = null;
            var file = filepath;

            // A relative path is resolved through the current context's MapPath before loading.
            if (!Path.IsPathRooted(file))
                file = Context.Current.MapPath(file);

            xd.Load(file);

            this.LoadFromXml(xd);
        }
    }
}
