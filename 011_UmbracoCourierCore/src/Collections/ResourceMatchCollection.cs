/*
 * Holds one match result per resource key and summarizes them; any value other than Match counts
 * as a change, and Error values are also counted on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Collections
{
    public class ResourceMatchCollection : SerializableDictionary<string, ItemMatch>
    {

        public void Add(string resource, ItemMatch match)
        {
            base.Add(resource, match);
        }

        public Dictionary<string, ItemMatch> ChangedItems()
        {
            // Error entries are included here too, since only Match values are filtered out.
            return this.Where(x => x.Value != ItemMatch.Match).ToDictionary(x => x.Key, x => x.Value);
        }

        public int Changes()
        {
            return this.Where(x => x.Value != ItemMatch.Match).Count();
        }

        public int Errors()
        {
            return this.Where(x => x.Value == ItemMatch.Error).Count();
        }

        public bool HasChanged(string resource)
        {
            if (this.ContainsKey(resource) == false)
            {
                // A resource with no recorded result is reported as changed.
                return true;
            }

            return (this[resource] != ItemMatch.Match);
        }

    }
}
