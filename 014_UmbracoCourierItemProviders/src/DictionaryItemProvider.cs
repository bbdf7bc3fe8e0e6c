namespace Umbraco.Courier.ItemProviders
{
    using System;
    using Umbraco.Courier.Core;
    using Umbraco.Courier.Core.Enums;
    using Umbraco.Courier.Core.Helpers;
    using Umbraco.Courier.Persistence;
    using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

    /// <summary>
    /// The dictionary item provider.
    /// </summary>
    public class DictionaryItemProvider : GenericItemProvider<DictionaryItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DictionaryItemProvider"/> class. 
        /// </summary>
        public DictionaryItemProvider()
        {
            this.Id = ProviderIDCollection.dictionaryItemProviderGuid;
            this.Name = "Dictionary items";
            this.Description = "Transfers dictionary items for all languages";
            this.ExtractionDirectory = "Dictionary";
            // Shares the data type index of -90, so it comes before content types that reference
            // dictionary keys.
            this.Index = -90;
            this.ProviderIcon = "icon-book-alt";
        }

        /// <summary>
        /// Persists an item to the database.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="Item"/>.
        /// </returns>
        public override DictionaryItem HandleItemExtract(DictionaryItem item)
        {
            DictionaryItem databaseDictionaryItem = item;
            databaseDictionaryItem = this.DatabasePersistence.PersistItem<DictionaryItem>(databaseDictionaryItem);

            // The event id is built from the saved item's database id, not the incoming
            // identifier.
            this.ExecutionContext.QueueEvent("ClearDictionaryCache", this.ExecutionContext.CreateId(databaseDictionaryItem.Id.ToString(), item.ItemId.ProviderId), null, EventManagerSystemQueues.DeploymentComplete);

            return databaseDictionaryItem;
        }

        /// <summary>
        /// Packs an item with its dependencies.
        /// </summary>
        /// <param name="id">
        /// The ID of the item to return
        /// </param>
        /// <returns>
        /// The <see cref="Item"/>.
        /// </returns>
        public override DictionaryItem HandleItemPack(ItemIdentifier id)
        {
            DictionaryItem item = this.DatabasePersistence.RetrieveItem<DictionaryItem>(id);

            if (item == null)
            {
                return null;
            }

            // Include dependency on parent
            if (!string.IsNullOrWhiteSpace(item.Parent))
            {
                // A parent key must be deployed first so the item has somewhere to attach on the
                // target.
                item.Dependencies.Add(this.ExecutionContext.CreateId(item.Parent, ProviderIDCollection.dictionaryItemProviderGuid));
            }

            // Include dependencies on languages
            foreach (var translation in item.Translations)
            {
                // Each translation needs its language present on the target, addressed by culture
                // alias.
                item.Dependencies.Add(this.ExecutionContext.CreateId(translation.CultureAlias, ProviderIDCollection.languageItemProviderGuid));
            }

            return item;
        }
    }
}
