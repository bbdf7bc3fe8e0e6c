/*
 * Supplies the shared container persister with two values for document type containers: the
 * Umbraco node object type id and the Courier item provider id. The base class does all the
 * reading and writing.
 */
using System;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(DocumentTypeContainer), typeof(NHibernateProvider))]
    public class DocumentTypeContainerItem : ContainerItemPersisterBase<DocumentTypeContainer>
    {
        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.DocumentTypeContainer; }
        }

        protected override Guid ItemProviderId
        {
            get { return ItemProviderIds.documentTypeContainerItemProviderGuid; }
        }
    }
}
