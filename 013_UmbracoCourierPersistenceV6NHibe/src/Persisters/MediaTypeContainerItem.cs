/*
 * Supplies the shared container persister with two values for media type containers: the Umbraco
 * node object type id and the Courier item provider id. The base class does all the reading and
 * writing.
 */
using System;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(MediaTypeContainer), typeof(NHibernateProvider))]
    public class MediaTypeContainerItem : ContainerItemPersisterBase<MediaTypeContainer>
    {
        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.MediaTypeContainer; }
        }

        protected override Guid ItemProviderId
        {
            get { return ItemProviderIds.mediaTypeContainerItemProviderGuid; }
        }
    }
}
