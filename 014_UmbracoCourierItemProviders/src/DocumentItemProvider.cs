/*
 * Document provider that fills ContentItemProvider's abstract ids and names with document values.
 * On extraction it flags relations for post-processing, persists the item and queues cache clears.
 * For non-draft items it then queues a publish or unpublish (skipped for blueprints), a cache
 * refresh and an index update.
 */
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders
{
    public abstract class DocumentItemProvider<T> : ContentItemProvider<T, DocumentType>
        where T : Document, new()
    {
        public override T HandleItemExtract(T item)
        {
            if (item.Relations != null && item.Relations.Any())
            {
                item.PostProcess = true;
            }

            // The persisted item replaces the input, so the queued events below use the returned
            // item's ItemId.
            item = DatabasePersistence.PersistItem(item);

            // These two cache clears are queued for every extracted document, drafts included.
            ExecutionContext.QueueEvent("ClearInternalDataCache");
            ExecutionContext.QueueEvent("ClearRoutesCache");
            // Drafts skip everything below: no publish-state change, no cache refresh and no index
            // update.
            if (!item.Draft)
            {
                // Blueprints are never published or unpublished.
                if (item is Blueprint) { }
                else if (item.Published)
                {
                    // The event goes to both the Dependancy and Managable queues, combined as
                    // flags.
                    ExecutionContext.QueueEvent("PublishDocument", item.ItemId,
                        queue: Core.Enums.EventManagerSystemQueues.Dependancy |
                               Core.Enums.EventManagerSystemQueues.Managable);
                }
                else
                {
                    ExecutionContext.QueueEvent("UnPublishDocument", item.ItemId,
                        queue: Core.Enums.EventManagerSystemQueues.Dependancy |
                               Core.Enums.EventManagerSystemQueues.Managable);
                }

                // The refresh and index events go to the Cleanup queue.
                ExecutionContext.QueueEvent("RefreshCache",
                    queue: Core.Enums.EventManagerSystemQueues.Cleanup);
                ExecutionContext.QueueEvent("UpdateLuceneIndexes", item.ItemId,
                    queue: Core.Enums.EventManagerSystemQueues.Cleanup);
            }
            
            return item;
        }

        protected override System.Guid PropertyDataItemProviderId
        {
            get {  return ItemProviderIds.propertyDataItemProviderGuid; }
        }

        protected override string PropertyDataDependencyName
        {
            get { return "Document Property data"; }
        }

        protected override System.Guid ContentTypeItemProviderId
        {
            get { return ItemProviderIds.documentTypeItemProviderGuid; }
        }

        protected override string ContentTypeDependencyNamePrefix
        {
            get { return "Document type: "; }
        }

        protected override string ParentDependencyNamePrefix
        {
            get { return "Parent Document: "; }
        }

        protected override string ChildDependencyNamePrefix
        {
            get { return "Child document: "; }
        }
    }
}
