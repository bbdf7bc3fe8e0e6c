/*
 * Handles the queued event aliased ClearDomainCache with one call to CacheHelper, the same for
 * every item.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearDomainCache": refreshes the host's domain caches.
    /// </summary>
    public class ClearDomainCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearDomainCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // Neither the item identifier nor the parameters are read.
            CacheHelper.ClearDomainCache();
        }
    }
}
