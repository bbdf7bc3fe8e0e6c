/*
 * Keyed collection of item identifiers that looks each one up by its Id string.
 */
using System.Collections.ObjectModel;

namespace Umbraco.Courier.Core
{
    internal class CachedItemIdentifierCollection : KeyedCollection<string, ItemIdentifier>
    {
        protected override string GetKeyForItem(ItemIdentifier item)
        {
            return item.Id;
        }
    }
}
