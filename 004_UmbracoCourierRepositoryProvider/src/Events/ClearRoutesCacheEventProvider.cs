/*
 * Handles the queued event aliased ClearRoutesCache with one call to CacheHelper, the same for
 * every item.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearRoutesCache": clears the published content routes.
    /// </summary>
    public class ClearRoutesCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearRoutesCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // Neither the item identifier nor the parameters are read.
            CacheHelper.ClearRoutesCache();
        }
    }
}
