/*
 * Records a match status per item, stored under the string from the item identifier's UniqueKey.
 * Each query turns stored keys back into identifiers through the ItemIdentifier string constructor
 * and filters by status or ProviderId. Any status other than Match, Error included, counts as a
 * change, and Errors counts a subset of Changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Collections
{
    public class ItemMatchCollection : SerializableDictionary<string, ItemMatch>
    {
       

        /// <summary>
        /// The key is the identifier's UniqueKey, so lookups must use UniqueKey too, as HasChanged
        /// does.
        /// </summary>
        public void Add(ItemIdentifier id, ItemMatch match)
        {
            this.Add(id.UniqueKey(), match);
        }

        public Dictionary<ItemIdentifier, ItemMatch> AllItems()
        {
            return this.ToDictionary(x => new ItemIdentifier(x.Key), x => x.Value);
        }

        public Dictionary<ItemIdentifier, ItemMatch> AllItems(Guid provider)
        {
            // A new identifier is parsed per entry for the provider test and again for the result
            // key.
            return this.Where(x => new ItemIdentifier(x.Key).ProviderId == provider).ToDictionary(x => new ItemIdentifier(x.Key), x => x.Value);
        }


        public Dictionary<ItemIdentifier, ItemMatch> ChangedItems()
        {
            return this.Where(x => x.Value != ItemMatch.Match).ToDictionary(x => new ItemIdentifier(x.Key), x => x.Value);
        }

        public Dictionary<ItemIdentifier, ItemMatch> ChangedItems(Guid provider)
        {
            return this.Where(x => x.Value != ItemMatch.Match && new ItemIdentifier(x.Key).ProviderId == provider).ToDictionary(x => new ItemIdentifier(x.Key), x => x.Value);
        }

        public Dictionary<ItemIdentifier, ItemMatch> MatchedItems(Guid provider)
        {
            return this.Where(x => x.Value == ItemMatch.Match && new ItemIdentifier(x.Key).ProviderId == provider).ToDictionary(x => new ItemIdentifier(x.Key), x => x.Value);
        }

        public int Changes()
        {
            // Uses the same rule as ChangedItems, so the result equals ChangedItems().Count
            // without building identifiers.
            return this.Where(x => x.Value != ItemMatch.Match).Count();
        }

        public int Errors()
        {
            return this.Where(x => x.Value == ItemMatch.Error).Count();
        }

        /// <summary>
        /// An item with no recorded status is reported as changed, so unseen items are handled like
        /// changed ones.
        /// </summary>
        public bool HasChanged(ItemIdentifier itemId)
        {
            if (!this.ContainsKey(itemId.UniqueKey()))
            {
                return true;
            }
            else
            {
                return this[itemId.UniqueKey()] != ItemMatch.Match;
            }
        }
    }
}
