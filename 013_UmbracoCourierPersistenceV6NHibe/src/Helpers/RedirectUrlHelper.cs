/*
 * Converts redirect URL records between Courier's RedirectUrl item, the persisted
 * UmbracoRedirectUrl entity and a SystemItem used for listing. It reads entities through an
 * NHibernate session by Guid key, all at once, or by content key. Create only maps and does not
 * save. Update copies fields onto an existing entity and also leaves persisting to the caller.
 */
using System.Collections.Generic;
using NHibernate;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;
using System;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class RedirectUrlHelper : DataHelperBase
    {
        /// <summary>
        /// This is the entity name used in the HQL query in GetRedirectUrlIdsForContent, not a
        /// table name.
        /// </summary>
        private const string UmbracoRedirectUrl = "UmbracoRedirectUrl";

        public RedirectUrlHelper(ExecutionContext executionContext)
            : base(executionContext)
        {
        }

        public UmbracoRedirectUrl Create(RedirectUrl item, ISession session)
        {
            return Map(item);
        }

        public UmbracoRedirectUrl Get(string id, ISession session)
        {
            Guid guid;
            // An id that is not a Guid yields null rather than an exception; for example, "abc"
            // returns null.
            if (!Guid.TryParse(id, out guid))
            {
                return null;
            }
            return Get(guid, session);
        }

        public UmbracoRedirectUrl Get(Guid id, ISession session)
        {
            return session.Get<UmbracoRedirectUrl>(id);
        }

        public global::System.Collections.Generic.IList<UmbracoRedirectUrl> All(ISession session)
        {
            return session.CreateCriteria<UmbracoRedirectUrl>().List<UmbracoRedirectUrl>();
        }

        public UmbracoRedirectUrl Update(RedirectUrl redirectUrl, UmbracoRedirectUrl umbracoRedirectUrl, ISession session)
        {
            // The entity's Id is left untouched. Only these four data fields are copied from the
            // item.
            umbracoRedirectUrl.CreateDateUtc = redirectUrl.CreateDateUtc;
            umbracoRedirectUrl.Url = redirectUrl.Url;
            umbracoRedirectUrl.ContentKey = redirectUrl.ContentKey;
            umbracoRedirectUrl.UrlHash = redirectUrl.UrlHash;
            return umbracoRedirectUrl;
        }

        public global::System.Collections.Generic.IEnumerable<Guid> GetRedirectUrlIdsForContent(Guid contentUniqueId, ISession session)
        {

            // Selects only the Guid ids of redirects that point at the content key. The key is
            // bound as a query parameter, not formatted into the string.
            var ids = session.CreateQuery(string.Format("select r.id as Id from {0} r where r.ContentKey = :contentKey", UmbracoRedirectUrl))
                .SetParameter("contentKey", contentUniqueId)
                .List<Guid>();

            return ids;
        }

        public RedirectUrl Map(UmbracoRedirectUrl umbracoRedirectUrl, ItemIdentifier itemId)
        {
            // The name is built from the content key, giving "Redirect url for: " followed by the
            // key's Guid text.
            var redirectUrl = new RedirectUrl()
            {
                ItemId = itemId,
                Name = "Redirect url for: " + umbracoRedirectUrl.ContentKey,
                CreateDateUtc = umbracoRedirectUrl.CreateDateUtc,
                Url = umbracoRedirectUrl.Url,
                ContentKey = umbracoRedirectUrl.ContentKey,
                UrlHash = umbracoRedirectUrl.UrlHash
            };

            return redirectUrl;
        }


        public UmbracoRedirectUrl Map(RedirectUrl redirectUrl)
        {
            // Guid.Parse throws a FormatException when the item identifier is not a Guid, whereas
            // Get(string) returns null for the same input.
            return new UmbracoRedirectUrl()
            {
                Id = Guid.Parse(redirectUrl.ItemId.Id),
                CreateDateUtc = redirectUrl.CreateDateUtc,
                Url = redirectUrl.Url,
                ContentKey = redirectUrl.ContentKey,
                UrlHash = redirectUrl.UrlHash
            };
        }

        public SystemItem MapToSystemItem(UmbracoRedirectUrl umbracoRedirectUrl)
        {

            // Name holds the entity's Guid text, and the item id is created from that text under
            // the redirect URL provider id. Children are never reported.
            var systemItem = new SystemItem
            {
                Name = umbracoRedirectUrl.Id.ToString(),
                Description = "Redirect url for: " + umbracoRedirectUrl.ContentKey,
                ItemId = this.ExecutionContext.CreateId(umbracoRedirectUrl.Id.ToString(), ItemProviderIds.redirectUrlItemProviderGuid),
                HasChildren = false
            };

            return systemItem;
        }




    }
}
