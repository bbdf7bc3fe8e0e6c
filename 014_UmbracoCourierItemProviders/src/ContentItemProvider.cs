/*
 * Shared provider logic for content items. It lists available items by sort order, packs an item
 * together with its dependencies, and persists relations after extraction. Subclasses supply the
 * provider ids and dependency names through the abstract properties. Packing loads the item and
 * then adds dependencies: property data, content type, optional parent and children (from provider
 * configuration) and tags. It also flags PostProcess when relations exist, and
 * HandleItemPostProcess persists those relations later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.ItemProviders
{
    public abstract class ContentItemProvider<T, TContentType> : GenericItemProvider<T>
        where T : ContentBase
        where TContentType : ContentTypeCompositionBase
    {
        /// <summary>
        /// Static in a generic class, so the cache is held separately for each T and TContentType
        /// pair and is read from settings at most once per pair.
        /// </summary>
        private static bool? _includeChildren;

        protected abstract Guid PropertyDataItemProviderId { get; }
        protected abstract string PropertyDataDependencyName { get; }
        protected abstract Guid ContentTypeItemProviderId { get; }
        protected abstract string ContentTypeDependencyNamePrefix { get; }
        protected abstract string ParentDependencyNamePrefix { get; }
        protected abstract string ChildDependencyNamePrefix { get; }

        public bool IncludeChildren
        {
            get
            {
	            // On first access the settings result is stored in the cache, so later calls skip
	            // the configuration lookup.
	            return _includeChildren ?? (_includeChildren = GetIncludeChildren()) ?? false;
            }
        }

	    private bool GetIncludeChildren()
	    {
		    var config = ExecutionContext.SettingsManager.GetItemProviderConfiguration(this);
		    if (config == null)
		    {
			    return false;
		    }
		    var node = config.SelectSingleNode(".//includeChildren");
		    // Only a node whose value equals "true" ignoring case enables children, so "True"
		    // counts and "yes" does not; a missing node also gives false.
		    return node != null && Xml.GetNodeValue(node).Equals("true", StringComparison.OrdinalIgnoreCase);
	    }

        public override List<SystemItem> AvailableSystemItems()
        {
            // Ascending SortOrder keeps sibling items in their tree order.
            return DatabasePersistence.AvailableItems<T>().OrderBy(d => d.SortOrder).ToList();
        }

        public override List<SystemItem> AvailableSystemItems(ItemIdentifier itemId)
        {
            // Lists only the items under itemId; PerformHandlePack uses it to find an item's
            // children.
            return DatabasePersistence.AvailableItems<T>(itemId).OrderBy(d => d.SortOrder).ToList();
        }

        public override T HandleItemPostProcess (T item)
        {
            foreach (var relation in item.Relations)
            {
                DatabasePersistence.PersistItem<Relation>(relation);
            }
            return item;
        }

        protected virtual T PerformHandlePack(ItemIdentifier id)
        {
            var item = DatabasePersistence.RetrieveItem<T>(id);
            if (item == null)
                return null;

            // Property data is keyed by the item's own id string under the property data provider,
            // sent as a child and always hash-checked.
            Dependency propertyDependency = new Dependency
            {
                ItemId = ExecutionContext.CreateId(item.ItemId.Id, PropertyDataItemProviderId),
                Name = PropertyDataDependencyName,
                IsChild = true,
                ForceHashCheck = true
            };
            item.Dependencies.Add(propertyDependency);

            Dependency documentTypeDependency = new Dependency();

            var docTypeId = item.ContentTypeAlias;
            // When content types transfer by unique id, the alias is resolved to the content
            // type's id, and a missing type stops packing with an exception. Otherwise the alias
            // itself is the key.
            if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
            {
                var containerDocType = DatabasePersistence.RetrieveItem<TContentType>(ExecutionContext.CreateId(item.ContentTypeAlias, ContentTypeItemProviderId));
                if (containerDocType == null)
                    throw new NullReferenceException("Could not proceed, no content type found with alias " + item.ContentTypeAlias);
                docTypeId = containerDocType.ItemId.Id;
            }

            // The type's own provider, so a media type is packed as a media type.
            documentTypeDependency.ItemId = ExecutionContext.CreateId(docTypeId, ContentTypeItemProviderId);
            // The name always shows the alias, even when the key is the content type's id.
            documentTypeDependency.Name = ContentTypeDependencyNamePrefix + item.ContentTypeAlias;
            documentTypeDependency.ForceHashCheck = true;
            item.Dependencies.Add(documentTypeDependency);

            if (item.ParentUniqueId != Guid.Empty)
            {
                var configuration = ExecutionContext.SettingsManager.GetItemProviderConfigurationKeys(this);
                // The includeParents value must exist and lower-case to "true", so "TRUE" also
                // enables it. The parent id uses this provider's own Id, so the parent is packed
                // by the same provider.
                if (configuration.Keys.Contains("includeParents") && configuration["includeParents"].ToLower() == "true")
                {
                    Dependency parentDependency = new Dependency
                    {
                        ItemId = ExecutionContext.CreateId(item.ParentUniqueId.ToString(), Id),
                        Name = String.Concat(ParentDependencyNamePrefix, item.ParentUniqueId)
                    };
                    item.Dependencies.Add(parentDependency);
                }
            }


            if (IncludeChildren)
            {
                // Each item returned under this item's id becomes a child dependency named with
                // the child prefix plus its name.
                var childItems = AvailableSystemItems(item.ItemId);
                foreach (var childItem in childItems)
                {
                    Dependency childDependency = new Dependency
                    {
                        ItemId = childItem.ItemId,
                        Name = ChildDependencyNamePrefix + childItem.Name,
                        IsChild = true
                    };
                    item.Dependencies.Add(childDependency);
                }
            }

            if (item.HasTags)
            {
                // Tag relations are keyed by UniqueId rather than ItemId, under the tag relations
                // provider.
                item.Dependencies.Add(new Dependency(ExecutionContext.CreateId(item.UniqueId.ToString(), ProviderIDCollection.tagRelationsProviderGuid))
                {
                    IsChild = true,
                    Name = "Tags for:" + item.Name,
                    ForceHashCheck = true
                });
            }

            if (item.Relations != null && item.Relations.Count > 0)
            {
                // Items that carry relations are marked PostProcess; HandleItemPostProcess is the
                // step that persists those relations.
                item.PostProcess = true;
            }

            return item;
        }

        /// <summary>
        /// Sealed, so subclasses change packing by overriding PerformHandlePack instead.
        /// </summary>
        public sealed override T HandleItemPack(ItemIdentifier id)
        {
            return PerformHandlePack(id);
        }
    }
}
