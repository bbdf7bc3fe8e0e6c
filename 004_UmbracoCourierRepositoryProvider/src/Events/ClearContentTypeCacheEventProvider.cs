/*
 * Handles the queued event aliased ClearContentTypeCache by handing CacheHelper the item's id and
 * the host's content type service.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearContentTypeCache": refreshes the host's content type caches.
    /// </summary>
    public class ClearContentTypeCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearContentTypeCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // A null item identifier is passed on as a null id; the parameters are not read.
            CacheHelper.ClearContentTypeCache(itemId == null ? null : itemId.Id, global::Umbraco.Core.ApplicationContext.Current.Services.ContentTypeService);
        }
    }
}
