/*
 * Registers Relations with the NHibernateProvider but offers nothing to browse.
 */
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.RepositoryProviders;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(Relations), typeof(NHibernateProvider))]
    public class RelationsItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            // Returns an empty list for any itemId, created with capacity 0 since nothing is ever
            // added.
            return new List<SystemItem>(0);
        }
    }
}
