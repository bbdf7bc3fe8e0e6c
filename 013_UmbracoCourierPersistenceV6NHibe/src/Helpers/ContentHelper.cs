/*
 * Finds CmsContent rows by their node id, or by a node's unique id that the database persistence
 * layer first turns into a node id. Each lookup first checks a cache that maps node id to content
 * primary key. On a hit, the row is loaded by key through the session instead of by a criteria
 * query. The cache sits in the execution context's shared cache, so every ContentHelper on the
 * same context reads and fills the same dictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Core;
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class ContentHelper : DataHelperBase
    {
        public ContentHelper(Core.ExecutionContext executionContext)
            : base(executionContext)
        {
        }

        /// <summary>
        /// Maps node id to CmsContent Pk. Only rows that were found get added, so a node with no
        /// content is queried again on every call.
        /// </summary>
        private Dictionary<int, int> IdToPkCache
        {
            get
            {
                return (Dictionary<int, int>)ExecutionContext.ContextCache.GetOrAdd(
                    typeof(ContentHelper).Name + "IdToPkCache",
                    x => new Dictionary<int, int>());
            }
        }

        public CmsContent Get(int nodeId, ISession session)
        {
            if (IdToPkCache.ContainsKey(nodeId) == false)
            {
                var cmsContentItem = session.CreateCriteria<CmsContent>()
                   .Add(Restrictions.Eq("UmbracoNode.Id", nodeId))
                   .SetMaxResults(1)
                   .UniqueResult<CmsContent>();
                if (cmsContentItem == null)
                {
                    return null;
                }
                IdToPkCache[nodeId] = cmsContentItem.Pk;
                return cmsContentItem;
            }
            //we know it exists in the cache now
            return session.Get<CmsContent>(IdToPkCache[nodeId]);
        }

        public CmsContent Get(Guid uniqueId, ISession session)
        {
            // Zero means no node is known for the unique id, so null is returned without touching
            // the content table.
            var nodeId = ExecutionContext.DatabasePersistence.GetNodeId(uniqueId);
            if (nodeId == 0)
            {
                return null;
            }
            if (IdToPkCache.ContainsKey(nodeId) == false)
            {
                var cmsContentItem = session.CreateCriteria<CmsContent>()
                   .Add(Restrictions.Eq("UmbracoNode.Id", nodeId))
                   .SetMaxResults(1)
                   .UniqueResult<CmsContent>();
                if (cmsContentItem == null)
                {
                    return null;
                }
                // Unlike the int overload, a freshly found row is not returned here. Control falls
                // through and loads it a second time by Pk from the session.
                IdToPkCache[nodeId] = cmsContentItem.Pk;
            }
            //we know it exists in the cache now
            return session.Get<CmsContent>(IdToPkCache[nodeId]);
        }
    }
}
