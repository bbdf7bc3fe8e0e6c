using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "FlushTemplateCache": refreshes the host's template caches (the item id is the template alias).
    /// </summary>
    public class FlushTemplateCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "FlushTemplateCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            CacheHelper.ClearTemplateCache(itemId == null ? null : itemId.Id, global::Umbraco.Core.ApplicationContext.Current.Services.FileService);
        }
    }
}
