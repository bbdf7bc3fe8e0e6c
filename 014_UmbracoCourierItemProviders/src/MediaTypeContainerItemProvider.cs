using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Packs media type containers and adds each one's parent as a dependency.
    /// </summary>
    public class MediaTypeContainerItemProvider : GenericItemProvider<MediaTypeContainer>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MediaTypeContainerItemProvider()
        {
            this.Name = "Media type containers";
            this.Description = "Takes a container id as the item ID";
            this.Id = ItemProviderIds.mediaTypeContainerItemProviderGuid;
            this.ExtractionDirectory = "mediatypecontainers";
            // Runs before the document type provider, which has an index of -50, so containers
            // exist before the types placed inside them.
            this.Index = -100;
            this.ProviderIcon = "icon-folder";
        }

        /// <summary>
        /// Handles the item pack.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public override MediaTypeContainer HandleItemPack(ItemIdentifier id)
        {
            // Returns null when the item is not found, and nothing more gets packed.
            var item = DatabasePersistence.RetrieveItem<MediaTypeContainer>(id);

            if (item == null)
                return null;

            // figure out if this can be cast to a media type container, or a media type, if it can't then we know it's the root of the tree
            if (item.ParentId != null
                && item.ParentId != Guid.Empty)
            {
                // we must add this as a dependency, otherwise the containers will be created but in the wrong order on the target server
                var dependencyGuid = item.ParentType == Core.UmbracoNodeObjectTypeIds.MediaTypeContainer
                    ? ItemProviderIds.mediaTypeContainerItemProviderGuid
                    : item.ParentType == Core.UmbracoNodeObjectTypeIds.MediaType
                        ? ItemProviderIds.mediaTypeItemProviderGuid
                        : Guid.Empty;

                // A parent that is neither a media type container nor a media type gives
                // Guid.Empty, so no dependency is added for it.
                if (dependencyGuid != Guid.Empty)
                item.Dependencies.Add(new Dependency(ExecutionContext.CreateId(item.ParentId.Value.ToString(), dependencyGuid)));
            }

            return item;
        }
    }
}
