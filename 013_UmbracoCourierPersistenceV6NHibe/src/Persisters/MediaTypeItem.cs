/*
 * Fits media types into the shared content-type composition persister. It does this by supplying
 * the media type provider id, the node object type, the container type, whether property types
 * carry their own unique ids, and MediaTypeHelper. All persisting and retrieving is inherited from
 * ContentTypeCompositionPersisterBase.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(MediaType), typeof(NHibernateProvider))]
    public class MediaTypeItem : ContentTypeCompositionPersisterBase<MediaType>
    {
        protected override Guid ItemProviderId
        {
            get { return ItemProviderIds.mediaTypeItemProviderGuid; }
        }

        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.MediaType; }
        }

        protected override Guid ContainerTypeId
        {
            get { return UmbracoNodeObjectTypeIds.MediaTypeContainer; }
        }

        /// <summary>
        /// Follows the general PropertyTypesHaveUniqueIds flag; member types use a member-specific
        /// flag instead.
        /// </summary>
        protected override bool UseUniquePropertyTypeIds
        {
            get { return UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds; }
        }

        protected override ContentTypeHelperBase<MediaType> ContentTypeCompositionHelper 
        {
            get
            {
               return MediaTypeHelper;
            }
        }
    }
}
