using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearDictionaryCache": refreshes one dictionary item (the item id is its database id).
    /// </summary>
    public class ClearDictionaryCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearDictionaryCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            CacheHelper.ClearDictionaryCache(int.Parse(itemId.Id));
        }
    }
}
