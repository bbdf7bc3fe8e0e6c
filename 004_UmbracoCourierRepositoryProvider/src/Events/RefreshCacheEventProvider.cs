/*
 * Handles the queued event aliased RefreshCache with one CacheHelper call covering all published
 * content.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "RefreshCache": refreshes all published pages.
    /// </summary>
    public class RefreshCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "RefreshCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // Neither the item identifier nor the parameters are read.
            CacheHelper.RefreshAllPublishedContentCache();
        }
    }
}
