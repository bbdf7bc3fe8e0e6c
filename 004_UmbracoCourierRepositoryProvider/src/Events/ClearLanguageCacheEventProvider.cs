/*
 * Handles the queued event aliased ClearLanguageCache with one call to CacheHelper, the same for
 * every item.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearLanguageCache": refreshes the host's language caches.
    /// </summary>
    public class ClearLanguageCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearLanguageCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // Neither the item identifier nor the parameters are read.
            CacheHelper.ClearLanguageCache();
        }
    }
}
