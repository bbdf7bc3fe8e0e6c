/*
 * Generic base for content-type helpers that fixes the umbracoNode object type once, through the
 * abstract UmbracoNodeObjectType. It forwards alias, Guid, id and parent lookups to the inherited
 * ContentTypeHelper overloads with that type. A subclass chooses which kind of content type it
 * serves just by supplying the Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public abstract class ContentTypeHelperBase<T> : ContentTypeHelper where T : ContentTypeBase
    {
        protected ContentTypeHelperBase(ExecutionContext executionContext) : base(executionContext)
        {
        }

        public CmsContentType Get(string alias, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            return Get(alias, UmbracoNodeObjectType, session);
        }

        public string Alias(int id, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Uses the inherited Get(int, ISession) and returns null rather than throwing when no
            // content type has this id.
            var ct = Get(id, session);
            return ct == null ? null : ct.Alias;
        }

        public CmsContentType GetByGuid(Guid guid, ISession session)
        {
            return GetByGuid(guid, UmbracoNodeObjectType, session);
        }

        /// <summary>
        /// Object-type Guid that every lookup in this class filters on; each subclass supplies its
        /// own.
        /// </summary>
        protected abstract Guid UmbracoNodeObjectType { get; }

        public IList<CmsContentType> All(ISession session)
        {
            return base.All(UmbracoNodeObjectType, session);
        }

        public IList<CmsContentType> All(ItemIdentifier parentId, ISession session)
        {
            return All(parentId, UmbracoNodeObjectType, session);
        }

        public List<CmsPropertyType> GetPropertyTypes(string ctAlias, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            var ct = Get(ctAlias, session);

            // An unknown alias yields an empty list, so callers can iterate without a null check.
            if (ct == null)
            {
                return new List<CmsPropertyType>();
            }

            return ct.PropertyTypes.ToList();
        }
    }
}
