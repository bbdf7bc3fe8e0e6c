using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;
using Umbraco.Core.Services;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "UnPublishDocument": unpublishes a deployed document (the item id is its unique id)
    /// and refreshes its page cache. Runs after the commit, so the host reads the deployed rows.
    /// </summary>
    public class UnPublishDocumentEventProvider : ItemEventProvider
    {
        public override string Alias
        {
            get { return "UnPublishDocument"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            var content = global::Umbraco.Core.ApplicationContext.Current.Services.ContentService.GetById(Guid.Parse(itemId.Id));
            if (content == null)
            {
                CourierLogHelper.Warn<UnPublishDocumentEventProvider>("Could not unpublish document " + itemId.Id + ": not found");
                return;
            }

            global::Umbraco.Core.ApplicationContext.Current.Services.ContentService.UnPublish(content, 0);
            CacheHelper.RefreshContentCache(content);
        }
    }
}
