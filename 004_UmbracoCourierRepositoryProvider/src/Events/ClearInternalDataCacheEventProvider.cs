/*
 * Execute ignores its item id and parameters and makes one call that clears the host's internal
 * caches. The Alias below is the name this event is queued under.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearInternalDataCache": clears the host's repository and runtime caches.
    /// </summary>
    public class ClearInternalDataCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearInternalDataCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            CacheHelper.ClearInternalCache();
        }
    }
}
