/*
 * Item provider that reads and writes domain and culture items through DatabasePersistence.
 * Packing retrieves the item and adds dependencies on its document and its language, so both exist
 * on the target before the domain is applied. Extraction persists the item and queues a domain
 * cache clear that runs when the deployment completes.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders.ItemProviders
{
    public class DomainCultureProvider : GenericItemProvider<DomainCultureItem>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DomainCultureProvider()
        {
            this.Name = "DomainCulture";
            this.Description = "Transfers domain and culture information related to documents";
            // Uses ProviderIDCollection ids, unlike the ItemProviderIds used by the other
            // providers here.
            this.Id = ProviderIDCollection.domainItemProviderGuid;
            this.ExtractionDirectory = "domains";
        }

        public override DomainCultureItem HandleItemExtract(DomainCultureItem item)
        {
            // Whatever persistence returns is handed back as the extracted item.
            var persisted = DatabasePersistence.PersistItem<DomainCultureItem>(item);

            // Queued after persisting, with no item id, to run at deployment completion.
            ExecutionContext.QueueEvent("ClearDomainCache", null, null, EventManagerSystemQueues.DeploymentComplete);

            return persisted;
        }

        public override DomainCultureItem HandleItemPack(ItemIdentifier id)
        {
            var item = DatabasePersistence.RetrieveItem<DomainCultureItem>(id);

            if (item == null)
                return null;

            // An empty node id adds no document dependency.
            if (item.NodeId != Guid.Empty)
                item.Dependencies.Add(ExecutionContext.CreateId(item.NodeId.ToString(), ProviderIDCollection.documentItemProviderGuid));

            // A null or empty culture alias adds no language dependency.
            if (!string.IsNullOrEmpty(item.CultureAlias))
                item.Dependencies.Add(ExecutionContext.CreateId(item.CultureAlias, ProviderIDCollection.languageItemProviderGuid));

            return item;
        }
    }
}
