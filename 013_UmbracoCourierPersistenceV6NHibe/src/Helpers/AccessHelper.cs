/*
 * Maps a Courier public-access entry onto the UmbracoAccess NHibernate entity and its child rules,
 * and reads or deletes those records through a caller-supplied session. Create builds a new
 * record, and Update rewrites an already loaded record in place. Both translate the protected,
 * login and no-access node references into database node ids through
 * ExecutionContext.DatabasePersistence.GetNodeId. Neither method saves anything, so the caller
 * must persist the returned entity. Get, Delete and the dependency lookup query UmbracoAccess by
 * Guid or by node id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class AccessHelper : DataHelperBase
    {
        /// <summary>
        /// Entity name inserted into the HQL strings built by Get and GetDependencyIdsFromDatabase.
        /// </summary>
        private const string UmbracoAccess = "UmbracoAccess";

        public AccessHelper(ExecutionContext executionContext)
            : base(executionContext)
        {
        }

        /// <summary>
        /// Rules are matched by Id. Stored rules whose Id is absent from the entry are detached and
        /// removed, matching ones are overwritten, and unmatched entry rules are appended. Example:
        /// stored rules {1,2} and entry rules {2,3} leave rules {2,3}, with 2 updated and 3 added.
        /// The session argument is not used.
        /// </summary>
        public UmbracoAccess Update(PublicAccessEntry publicAccessEntry, UmbracoAccess access, ISession session)
        {
            access.UpdateDate = DateTime.UtcNow;
            access.NodeId = ExecutionContext.DatabasePersistence.GetNodeId(publicAccessEntry.ProtectedNodeId);
            access.LoginNodeId = ExecutionContext.DatabasePersistence.GetNodeId(publicAccessEntry.LoginNodeId);
            access.NoAccessNodeId = ExecutionContext.DatabasePersistence.GetNodeId(publicAccessEntry.NoAccessNodeId);

            // ToArray materialises the list so the collection is not modified while the Where
            // query is still enumerating it.
            var removeRules = access.UmbracoAccessRules.Where(x => !publicAccessEntry.Rules.Any(r => r.Id == x.Id)).ToArray();
            foreach (var umbracoAccessRule in removeRules)
            {
                // Clears the back-reference as well as removing the rule, so neither side of the
                // association still points at the other.
                umbracoAccessRule.UmbracoAccess = null;
                access.UmbracoAccessRules.Remove(umbracoAccessRule);
            }

            foreach (var publicAccessRule in publicAccessEntry.Rules)
            {
                var umbracoAccessRule = access.UmbracoAccessRules.FirstOrDefault(r => r.Id == publicAccessRule.Id);
                if (umbracoAccessRule == null)
                {
                    umbracoAccessRule = new UmbracoAccessRule();
                    access.UmbracoAccessRules.Add(umbracoAccessRule);
                }
                umbracoAccessRule.Id = publicAccessRule.Id;
                // Set on existing and new rules alike, so every rule left in the collection points
                // back at this record.
                umbracoAccessRule.UmbracoAccess = access;
                umbracoAccessRule.CreateDate = DateTime.UtcNow;
                umbracoAccessRule.UpdateDate = DateTime.UtcNow;
                umbracoAccessRule.RuleType = publicAccessRule.RuleType;
                umbracoAccessRule.RuleValue = publicAccessRule.RuleValue;
            }

            return access;
        }

        /// <summary>
        /// Builds a new, unsaved record whose Id comes from the entry's item id; Guid.Parse throws
        /// a FormatException if that is not a Guid string.
        /// </summary>
        public UmbracoAccess Create(PublicAccessEntry publicAccessEntry)
        {
            var access = new UmbracoAccess()
            {
                CreateDate = DateTime.UtcNow,
                Id = Guid.Parse(publicAccessEntry.ItemId.Id),
                NodeId = ExecutionContext.DatabasePersistence.GetNodeId(publicAccessEntry.ProtectedNodeId),
                LoginNodeId = ExecutionContext.DatabasePersistence.GetNodeId(publicAccessEntry.LoginNodeId),
                NoAccessNodeId = ExecutionContext.DatabasePersistence.GetNodeId(publicAccessEntry.NoAccessNodeId)
            };
            foreach (var publicAccessRule in publicAccessEntry.Rules)
            {
                access.UmbracoAccessRules.Add(new UmbracoAccessRule()
                {
                    Id = publicAccessRule.Id,
                    UpdateDate = DateTime.UtcNow,
                    CreateDate = DateTime.UtcNow,
                    RuleType = publicAccessRule.RuleType,
                    RuleValue = publicAccessRule.RuleValue,
                    UmbracoAccess = access
                });
            }
            // Copies CreateDate so the two timestamps of a new record are identical rather than a
            // few ticks apart.
            access.UpdateDate = access.CreateDate;
            return access;
        }

        public IList<UmbracoAccess> All(ISession session)
        {
            return session.CreateCriteria<UmbracoAccess>().List<UmbracoAccess>();
        }

        public UmbracoAccess Get(string id, ISession session)
        {
            // UniqueResult returns null when no record matches, and Guid.Parse throws on a
            // malformed id.
            var record = session.CreateQuery(string.Format("from {0} a where a.Id = :id", UmbracoAccess))
                .SetParameter("id", Guid.Parse(id))
                .SetMaxResults(1)
                .UniqueResult<UmbracoAccess>();
            return record;
        }

        public List<Guid> GetDependencyIdsFromDatabase(UmbracoNode node, ISession session)
        {
            // When this compatibility flag is off, no query runs and the node reports no access
            // dependencies.
            if (UmbracoCompatibilityHelper.UsesAccessRulesInDatabase)
            {
                var records = session.CreateQuery(string.Format("from {0} a where a.NodeId = :nodeId", UmbracoAccess))
                    .SetParameter("nodeId", node.Id)
                    .List<UmbracoAccess>();
                // A node can be protected by several records, so every matching Id is returned.
                return records.Select(x => x.Id).ToList();
            }
            return new List<Guid>();
        }

        /// <summary>
        /// Returns false when no entry has the id.
        /// </summary>
        public bool Delete(string id, ISession session)
        {
            // session.Get looks up by primary key and yields null for an unknown Guid.
            var record = session.Get<UmbracoAccess>(Guid.Parse(id));
            if (record == null)
            {
                return false;
            }
            // Only schedules the delete; the row is removed when the session flushes.
            session.Delete(record);
            return true;
        }
    }
}
