/*
 * Handles the queued event aliased ClearRelationTypeCache with one call to CacheHelper, the same
 * for every item.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearRelationTypeCache": refreshes the host's relation type caches.
    /// </summary>
    public class ClearRelationTypeCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearRelationTypeCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // Neither the item identifier nor the parameters are read.
            CacheHelper.ClearRelationTypeCache();
        }
    }
}
