using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "ClearDataTypeCache": refreshes the host's data type caches after data types were deployed.
    /// </summary>
    public class ClearDataTypeCacheEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "ClearDataTypeCache"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            CacheHelper.ClearDataTypeCache();
        }
    }
}
