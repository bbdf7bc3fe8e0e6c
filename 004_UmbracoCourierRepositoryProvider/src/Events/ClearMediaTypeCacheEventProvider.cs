/*
 * Handles the queued event aliased ClearMediaTypeCache by handing CacheHelper the item's id and
 * the host's content type service, which also serves media types.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearMediaTypeCache": refreshes the host's media type caches.
    /// </summary>
    public class ClearMediaTypeCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearMediaTypeCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // A null item identifier is passed on as a null id; the parameters are not read.
            CacheHelper.ClearMediaTypeCache(itemId == null ? null : itemId.Id, global::Umbraco.Core.ApplicationContext.Current.Services.ContentTypeService);
        }
    }
}
