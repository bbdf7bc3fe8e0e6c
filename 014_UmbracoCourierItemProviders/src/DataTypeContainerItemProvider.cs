/*
 * Packs and transfers data type folders, identified by container ID. Packing reads the folder
 * record and, when it has a non-empty parent, adds a dependency on that parent through the
 * provider that matches the parent's node object type.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders
{
    public class DataTypeContainerItemProvider : GenericItemProvider<DataTypeContainer>
    {
        public DataTypeContainerItemProvider()
        {
            Name = "Data type containers";
            Description = "Takes a container id as the item ID";
            this.Id = ItemProviderIds.dataTypeContainerItemProviderGuid;
            this.ExtractionDirectory = "datatypecontainers";
            this.Index = -100;
            this.ProviderIcon = "icon-folder";
        }

        public override DataTypeContainer HandleItemPack(ItemIdentifier id)
        {
            var item = this.DatabasePersistence.RetrieveItem<DataTypeContainer>(id);
            // An unknown container yields null and no dependencies.
            if (item == null)
            {
                return null;
            }

            // Add parent dependency
            if (item.ParentId != null && item.ParentId.Value != Guid.Empty)
            {   
                // A parent that is a data type container or a data type is routed to its provider;
                // any other parent type maps to Guid.Empty.
                var itemProviderId = item.ParentType == UmbracoNodeObjectTypeIds.DataTypeContainer
                    ? ItemProviderIds.dataTypeContainerItemProviderGuid
                    : item.ParentType == UmbracoNodeObjectTypeIds.DataType
                        ? ItemProviderIds.dataTypeItemProviderGuid
                        : Guid.Empty;

                // Parents of other object types add no dependency, so the folder is packed alone.
                if (itemProviderId != Guid.Empty)
                {
                    item.Dependencies.Add(new Dependency(this.ExecutionContext.CreateId(item.ParentId.Value.ToString(), itemProviderId)));
                }
            }

            return item;
        }
    }
}
