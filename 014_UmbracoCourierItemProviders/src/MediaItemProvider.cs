/*
 * Media provider built on the generic content provider. The overridden properties give the base
 * class the provider ids and name prefixes it uses for media. On extract, each item is saved
 * through the persistence layer, and then cache events are queued so the target refreshes its
 * media data.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Interfaces;
using ItemProviderIds = Umbraco.Courier.Core.ItemProviderIds;

namespace Umbraco.Courier.ItemProviders
{
    public class MediaItemProvider :
        ContentItemProvider<Media, MediaType> //NOTE: MediaType is not used for media, this is just here to satisfy the generic list render
    {
        public MediaItemProvider()
        {
            this.Name = "Media";
            this.Description = "Transfers media, takes the media uniqueID as key";
            this.Id = Core.ItemProviderIds.mediaItemProviderGuid;
            this.ExtractionDirectory = "media";
            this.Index = -40;
            this.ProviderIcon = "icon-picture";
        }

        public override Media HandleItemExtract(Media item)
        {
            // The item returned by PersistItem replaces the one passed in, so the queued refresh
            // event and the return value use the saved item's ItemId.
            item = this.DatabasePersistence.PersistItem(item);
            
            // These two events go on separate queues: a general internal cache clear as a
            // post-step, and a refresh for this one item on the content and media XML rebuild
            // queue.
            this.ExecutionContext.QueueEvent("ClearInternalDataCache", null, null, EventManagerSystemQueues.Poststep);
            this.ExecutionContext.QueueEvent("RefreshMediaCache", item.ItemId, null, EventManagerSystemQueues.RebuildContentAndMediaXml);

            return item;
        }

        /// <summary>
        /// Points property data dependencies at the media property provider instead of the document
        /// one.
        /// </summary>
        protected override Guid PropertyDataItemProviderId
        {
            get { return ItemProviderIds.mediapropertyDataItemProviderGuid; }
        }

        protected override string PropertyDataDependencyName
        {
            get { return "Media Property data"; }
        }

        protected override Guid ContentTypeItemProviderId
        {
            // Content type dependencies resolve through the media type provider.
            get { return ItemProviderIds.mediaTypeItemProviderGuid; }
        }

        protected override string ContentTypeDependencyNamePrefix
        {
            get { return "Media Type: "; }
        }

        protected override string ParentDependencyNamePrefix
        {
            get { return "Parent Media: "; }
        }

        protected override string ChildDependencyNamePrefix
        {
            get { return "Child media: "; }
        }

        
    }
}
