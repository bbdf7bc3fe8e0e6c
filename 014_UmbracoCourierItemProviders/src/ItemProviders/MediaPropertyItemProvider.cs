/*
 * Packs media property data: it loads the stored property record for an id and adds a dependency
 * on the media item that owns it. A missing record yields null instead of an item.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders.ItemProviders
{
    public class MediaPropertyItemProvider : PropertyItemProvider
    {
        public MediaPropertyItemProvider()
        {
            this.Name = "Media Property Data";
            this.Description = "Transfers properties from any media item which supports it, it's unique key is NodeGuid";
            this.Id = ProviderIDCollection.mediapropertyDataItemProviderGuid;
            this.ExtractionDirectory = "mediaproperties";
            this.Index = -30;
            this.ProviderIcon = "icon-document";
        }

        public override ContentPropertyData HandleItemPack(ItemIdentifier id)
        {
            // Retrieval can return null when no property data exists for the id.
            var property = DatabasePersistence.RetrieveItem<ContentPropertyData>(id);

            //need this check here cause DB retrieval may not exist
            if(property == null)
                return null;

            //generate the dependency for the parent media item
            var parent = new Dependency
            {
                ItemId = ExecutionContext.CreateId(property.ContentUniqueId.ToString(), ProviderIDCollection.mediaItemProviderGuid),
                Name = "Media: " + property.ContentUniqueId,
                TransferObjectWithDependency = true
            };
            // The dependency id is ContentUniqueId as a string under the media item provider, so a
            // property of media with unique id X depends on item "X".
            property.Dependencies.Add(parent);

            return property;
        }
    }
}
