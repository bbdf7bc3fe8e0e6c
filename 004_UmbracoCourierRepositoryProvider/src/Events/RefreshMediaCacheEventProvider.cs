using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "RefreshMediaCache": refreshes one media item (the item id is its unique id).
    /// </summary>
    public class RefreshMediaCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "RefreshMediaCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            CacheHelper.ClearMediaCache(ExecutionContext.DatabasePersistence.GetNodeId(System.Guid.Parse(itemId.Id)));
        }
    }
}
