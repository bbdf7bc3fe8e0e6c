/*
 * Groups conflicts per item in a dictionary keyed by the item's UniqueKey string, where no two
 * entries in one list share a ConflictKey. Each Add first ensures the key has a list and then
 * appends conflicts, skipping duplicates. AddRange merges another collection the same way, and
 * ProviderConflicts filters by parsing keys back into identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Courier.Core
{
    public class ItemConflictCollection : SerializableDictionary<string, List<ItemConflict>>
    {
        public void Add(ItemIdentifier id, List<ItemConflict> conflicts)
        {
            // Even an empty list registers the item with an empty conflict list.
            AddItemId(id);
            foreach (var c in conflicts)
            {
                AddItemConflict(id, c);
            }
        }

        public void Add(ItemIdentifier id, ItemConflict conflict)
        {
            // A null conflict leaves the collection unchanged, so no empty entry is created.
            if (conflict == null)
                return;

            AddItemId(id);
            AddItemConflict(id, conflict);
        }

        public List<ItemConflict> GetItemConflicts(ItemIdentifier itemId)
        {
            // Looks up by ToString() rather than UniqueKey(), so it finds an entry only where
            // those two strings agree.
            return GetItemConflicts(itemId.ToString());
        }

        public List<ItemConflict> GetItemConflicts(string itemId)
        {
            return base.ContainsKey(itemId) ? this[itemId] : null;
        }

        public void AddRange(ItemConflictCollection collection)
        {
            foreach (var c in collection)
            {
                // Keys are parsed back into identifiers, and conflicts whose ConflictKey is
                // already present under the target key are skipped.
                Add(new ItemIdentifier(c.Key), c.Value);
            }
        }

        public bool ContainsKey(ItemIdentifier id)
        {
            return base.ContainsKey(id.UniqueKey());
        }

        public bool Exists(ItemConflict item)
        {
            if (!base.ContainsKey(item.ItemId.UniqueKey()))
                return false;

            List<ItemConflict> currentConflicts = this[item.ItemId.UniqueKey()];

            return !(currentConflicts.FirstOrDefault(x => x.ConflictKey == item.ConflictKey) == null);

        }

        public Dictionary<ItemIdentifier, List<ItemConflict>> ProviderConflicts(Guid provider)
        {
            // The values are the same list objects held here, so changes made through the result
            // show up in this collection.
            return this.Where(x => new ItemIdentifier(x.Key).ProviderId == provider)
                .ToDictionary(x => new ItemIdentifier(x.Key), x => x.Value);
        }

        #region priv methods

        private void AddItemConflict(ItemIdentifier id, ItemConflict conflict)
        {
            // Reads through the indexer directly, which is why every caller runs AddItemId first
            // to make sure the key exists.
            List<ItemConflict> l = base[id.UniqueKey()];
            if (l != null)
            {
                if (l.FirstOrDefault(x => x.ConflictKey == conflict.ConflictKey) == null)
                    l.Add(conflict);
            }
        }

        private void AddItemId(ItemIdentifier id)
        {
            if (!base.ContainsKey(id.UniqueKey()))
                base.Add(id.UniqueKey(), new List<ItemConflict>());
        }

        #endregion
    }
}
