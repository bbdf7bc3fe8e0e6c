/*
 * Supplies the shared container persister with two values for data type containers: the Umbraco
 * node object type id and the Courier item provider id. The base class does all the reading and
 * writing.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using NHibernate;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(DataTypeContainer), typeof(NHibernateProvider))]
    public class DataTypeContainerItem : ContainerItemPersisterBase<DataTypeContainer>
    {
        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.DataTypeContainer; }
        }

        protected override Guid ItemProviderId
        {
            get { return ItemProviderIds.dataTypeContainerItemProviderGuid; }
        }
    }
}
