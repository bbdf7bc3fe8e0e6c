/*
 * Reads and edits member-type records through NHibernate criteria queries on a session the caller
 * passes in. Most lookups join a content type to its umbraco node and filter by node id, alias or
 * the member-type node object type. Each internal update method finds exactly one row by alias,
 * overwrites its unique id and passes the entity to session.Update. No method here flushes or
 * commits, so the caller's session and transaction decide when changes reach the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class MemberTypeHelper : ContentTypeHelperBase<MemberType>
    {
        public MemberTypeHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }

        protected override Guid UmbracoNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.MemberType; }
        }

        /// <summary>
        /// Resolves the alias through the base Get, then hands the result to the overload below.
        /// </summary>
        public IList<CmsMemberType> GetMemberPropertyTypes(string ct, ISession session)
        {
            return GetMemberPropertyTypes(Get(ct, session), session);
        }

        /// <summary>
        /// Matches member-type rows whose node is the content type's node, so ct and its
        /// UmbracoNode must be loaded. An empty list means no member-type rows exist for it.
        /// </summary>
        public IList<CmsMemberType> GetMemberPropertyTypes(CmsContentType ct, ISession session)
        {
            var criteria = session.CreateCriteria<CmsMemberType>("mt")
                                  .CreateCriteria("UmbracoNode", "un", JoinType.InnerJoin)
                                  .Add(Restrictions.Eq("un.Id", ct.UmbracoNode.Id));

            return criteria.List<CmsMemberType>();
        }

        /// <summary>
        /// Filters on alias alone, with no node object type restriction. SetMaxResults(1) makes
        /// UniqueResult return one row when several match and null when none do.
        /// </summary>
        public CmsContentType GetMemberTypeByAlias(string alias, ISession session)
        {
            return session.CreateCriteria<CmsContentType>("ct")
                                   .Add(Restrictions.Eq("ct.Alias", alias))
                                   .SetMaxResults(1).UniqueResult<CmsContentType>();
        }

        /// <summary>
        /// The inner join drops content types without a node, and the object type filter keeps only
        /// member types.
        /// </summary>
        public IList<CmsContentType> GetAllMemberTypes(ISession session)
        {
            return session.CreateCriteria<CmsContentType>("ct")
                                              .CreateCriteria("UmbracoNode", "un", JoinType.InnerJoin)
                                              .Add(Restrictions.Eq("un.NodeObjectType", UmbracoNodeObjectTypeIds.MemberType))
                                              .List<CmsContentType>();
        }

        /// <summary>
        /// Updates the member type's unique id.
        /// </summary>
        /// <param name="memberType"></param>
        /// <param name="newId"></param>
        /// <param name="session"></param>
        internal void UpdateMemberTypeUniqueId(CmsContentType memberType, Guid newId, ISession session)
        {
            if(memberType == null)
                throw new ArgumentException("Member type cannot be null");

            if(newId == Guid.Empty)
                throw new ArgumentException("New Id cannot be empty.");

            // Re-queries by alias and member-type object type instead of editing memberType
            // directly, so the change lands on the session's own entity. Only memberType.Alias is
            // read.
            var all = session.CreateCriteria<CmsContentType>("ct")
              .CreateCriteria("UmbracoNode", "un", JoinType.InnerJoin)
              .Add(Restrictions.Eq("ct.Alias", memberType.Alias))
              .Add(Restrictions.Eq("un.NodeObjectType", UmbracoNodeObjectTypeIds.MemberType))
              .List<CmsContentType>();

            // Duplicates and misses both throw before anything changes, so an update happens only
            // when exactly one member type has this alias.
            if (all.Count > 1)
                throw new InvalidOperationException(string.Format(
                    "Query returned more than one member type (alias: {0}) - should be unique.", memberType.Alias));

            var found = all.FirstOrDefault();

            if (found == null)
                throw new InvalidOperationException(string.Format(
                  "Query did not return a member type with alias: {0}.", memberType.Alias));

            // The new id is set on the umbraco node, not on the content type row, so the node is
            // what gets passed to Update.
            found.UmbracoNode.UniqueId = newId;

            session.Update(found.UmbracoNode);
        }

        /// <summary>
        /// Updates the property type's unique id.
        /// </summary>
        /// <param name="newId"></param>
        /// <param name="session"></param>
        internal void UpdatePropertyTypeUniqueId(string contentTypeAlias, string propertyAlias, Guid newId, ISession session)
        {
            // Whitespace-only aliases are rejected, along with null or empty ones.
            if (string.IsNullOrWhiteSpace(contentTypeAlias))
                throw new ArgumentException("ContentType alias cannot be null or empty.");

            if (string.IsNullOrWhiteSpace(propertyAlias))
                throw new ArgumentException("Property alias cannot be null or empty.");

            if (newId == Guid.Empty)
                throw new ArgumentException("New Id cannot be empty.");

            // The join scopes the property alias to a content type by its alias. That content
            // type's object type is not checked.
            var all = session.CreateCriteria<CmsPropertyType>("pt")
              .CreateCriteria("CmsContentType", "ct", JoinType.InnerJoin)
              .Add(Restrictions.Eq("pt.Alias", propertyAlias))
              .Add(Restrictions.Eq("ct.Alias", contentTypeAlias))
              .List<CmsPropertyType>();

            if (all.Count > 1)
                throw new InvalidOperationException(string.Format(
                    "Query returned more than one member type propertytype (property alias: {0}, contentType alias: {1}) - should be unique.", propertyAlias, contentTypeAlias));

            var found = all.FirstOrDefault();

            if (found == null)
                throw new InvalidOperationException(string.Format(
                  "Query did not return a member type propertytype with alias: {0}, contentType alias: {1}.", propertyAlias, contentTypeAlias));

            // Here the unique id is set on the property type entity itself, not on a node.
            found.UniqueId = newId;

            session.Update(found);
        }
    }
}
