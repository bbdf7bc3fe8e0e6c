/*
 * Lists, reads, writes and deletes redirect URL records through the NHibernate session, using the
 * static RedirectUrlHelper for lookups and mapping. Every operation first checks
 * UmbracoCompatibilityHelper.UsesRedirectUrls. When it is false, listing returns an empty list and
 * retrieval returns null, while delete and persist throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V6.NHibernate.Persisters;

namespace Umbraco.Courier.Persistence.V7.NHibernate.Persisters
{
    [ItemCrud(typeof(RedirectUrl), typeof(V6.NHibernate.NHibernateProvider))]
    public class RedirectUrlItem : NHibernateItemCrud<RedirectUrl>
    {
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            if (UmbracoCompatibilityHelper.UsesRedirectUrls == false)
            {
                return new List<SystemItem>();
            }
            
            var db = GetCurrentSession();
            IList<UmbracoRedirectUrl> list = new List<UmbracoRedirectUrl>();
            if (itemId != null)
            {
                var redirect = RedirectUrlHelper.Get(itemId.Id, db);
                if (redirect != null)
                {
                    list.Add(redirect);
                }
            }
            else
            {
                list = RedirectUrlHelper.All(db);
            }

            // Mapping happens after the branch, so the single-item and full listings produce
            // SystemItems the same way.
            return list.Select(x => RedirectUrlHelper.MapToSystemItem(x)).ToList();
        }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            if (UmbracoCompatibilityHelper.UsesRedirectUrls == false)
            {
                throw new NotSupportedException("Redirect urls are not supported in the current version of Umbraco");
            }

            var db = GetCurrentSession();
            // Delete bypasses RedirectUrlHelper and loads the entity by its Guid key with session
            // Get. A non-Guid id or a missing record returns false instead of throwing.
            Guid redirectId;
            if (Guid.TryParse(itemId.Id, out redirectId) == false)
            {
                return false;
            }

            var url = db.Get<UmbracoRedirectUrl>(redirectId);
            if (url == null)
            {
                return false;
            }
            db.Delete(url);
            return true;
        }

        public override RedirectUrl PersistItem(RedirectUrl item)
        {
            if (UmbracoCompatibilityHelper.UsesRedirectUrls == false)
            {
                throw new NotSupportedException("Redirect urls are not supported in the current version of Umbraco");
            }
            var db = GetCurrentSession();
            // An existing record is updated in place; otherwise a new entity is created from the
            // item and saved. Either way the incoming item itself is returned, not the entity.
            var redirect = RedirectUrlHelper.Get(item.ItemId.Id, db);
            if (redirect == null)
            {
                var ent = RedirectUrlHelper.Create(item, db);
                db.Save(ent);
            }
            else
            {
                var ent = RedirectUrlHelper.Update(item, redirect, db);
                db.Update(ent);    
            }
            
            return item;
        }

        public override RedirectUrl RetrieveItem(ItemIdentifier itemId)
        {
            if (UmbracoCompatibilityHelper.UsesRedirectUrls == false)
            {
                return null;
            }
            var db = GetCurrentSession();
            // A missing record yields null. A found one is mapped back together with the
            // identifier the caller passed in.
            var redirect = RedirectUrlHelper.Get(itemId.Id, db);
            if (redirect == null)
            {
                return null;
            }
            return RedirectUrlHelper.Map(redirect, itemId);
        }
    }
}
