/*
 * Binds the generic document persister to plain Document items. It supplies the Umbraco object
 * type id for document nodes and hands over the provider's DocumentHelper, leaving all persistence
 * logic to DocumentItem<T>.
 */
#region

using System;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

#endregion

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Document), typeof(NHibernateProvider))]
    public class DocumentItem : DocumentItem<Document>
    {
        protected override Guid ContentObjectType
        {
            get
            {
                return UmbracoNodeObjectTypeIds.Document;
            }
        }

        protected override DocumentHelper DocumentHelper
        {
            get
            {
                return NhProvider.DocumentHelper;
            }
        }
    }
}
