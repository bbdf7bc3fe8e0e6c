using System.Collections.Generic;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// Placeholder persister: lists nothing, persists nothing and retrieves nothing, returning the
    /// given item unchanged on persist.
    /// </summary>
    [ItemCrud(typeof(DomainCultureItem), typeof (NHibernateProvider))]
    public class DomainCulture : NHibernateItemCrud<DomainCultureItem>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new System.NotImplementedException();
        }

        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            return new List<SystemItem>();
        }

        public override DomainCultureItem PersistItem(DomainCultureItem item)
        {
            return item;
        }

        public override DomainCultureItem RetrieveItem(ItemIdentifier itemId)
        {
            return null;
        }
    }
}
