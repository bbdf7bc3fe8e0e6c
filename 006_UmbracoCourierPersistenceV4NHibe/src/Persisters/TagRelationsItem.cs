/*
 * Registers TagRelations with the NHibernateProvider and offers no items to browse.
 */
using System.Collections.Generic;
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Utility;
using Umbraco.Courier.Providers.RevisionProviders;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.RepositoryProviders;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(TagRelations), typeof(NHibernateProvider))]
    public class TagRelationsItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            // Returns a new empty list on every call, so tag relations never appear in the item
            // tree whichever identifier is expanded.
            return new List<SystemItem>();
        }
    }
}
