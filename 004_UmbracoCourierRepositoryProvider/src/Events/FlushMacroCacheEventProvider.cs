using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "FlushMacroCache": refreshes the host's macro caches (the item id is the macro's).
    /// </summary>
    public class FlushMacroCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "FlushMacroCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            CacheHelper.ClearMacroCache(itemId == null ? null : itemId.Id);
        }
    }
}
