/*
 * Looks up, converts and updates Umbraco relations and relation types through an NHibernate
 * session. ConvertAllRelations turns stored relations, which point at entities by integer id, into
 * Relation items that point at them by GUID, using one batched id-to-GUID lookup. The
 * relation-type lookups by alias and by GUID keep two small maps from key to primary key in the
 * ExecutionContext's ContextCache. Each map is filled on the first successful query and read by
 * later calls. UpdateRelationType removes the source's entries from both maps before it copies
 * fields over.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Core;
using global::NHibernate;
using global::NHibernate.Criterion;


namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class RelationHelper : DataHelperBase
    {
       
        private readonly CmsNodeHelper _nodeHelper;

        public RelationHelper(ExecutionContext executionContext) : base(executionContext)
        {
            _nodeHelper = new CmsNodeHelper(executionContext);
        }

        /// <summary>
        /// Loads by primary key through the session.
        /// </summary>
        public UmbracoRelation GetRelation(int relationId, ISession session)
        {
            return session.Get<UmbracoRelation>(relationId);
        }

        /// <summary>
        /// Union drops relations that appear in both collections, so each relation on the node is
        /// listed once.
        /// </summary>
        public IList<UmbracoRelation> GetAllRelations(UmbracoNode node)
        {
            return node.ChildRelations.Union(node.ParentRelations).ToList();
        }

        /// <summary>
        /// Throws InvalidOperationException if any parent or child id has no GUID, so either every
        /// relation converts or none do.
        /// </summary>
        public List<Relation> ConvertAllRelations(params UmbracoRelation[] allRelations)
        {
            // Gathers every parent and child id for a single GetUniqueIds call. For example,
            // relations (parent 10, child 20) and (parent 10, child 30) give the ids {20, 30, 10}.
            var relIds = allRelations.Select(x => x.ChildId).Union(allRelations.Select(x => x.ParentId)).Distinct().ToArray();
            var allGuids = ExecutionContext.DatabasePersistence.GetUniqueIds(relIds);

            return allRelations.Select(x =>
            {
                if (allGuids.ContainsKey(x.ParentId) == false)
                {
                    throw new InvalidOperationException("No GUID found for entity id " + x.ParentId);
                }
                if (allGuids.ContainsKey(x.ChildId) == false)
                {
                    throw new InvalidOperationException("No GUID found for entity id " + x.ChildId);
                }
                var relation = new Relation(ExecutionContext, x.Id, allGuids[x.ParentId], allGuids[x.ChildId],
                                            x.UmbracoRelationType.Alias, x.Datetime) {Comment = x.Comment, DateTime = x.Datetime};
                // The name is built from the relation's ItemId, so every converted relation gets a
                // label.
                relation.Name = "Relation: " + relation.ItemId;
                return relation;
            }).ToList();
           
        }

        /// <summary>
        /// Returns null for a blank alias or an unknown alias. A miss is not cached, so each later
        /// call for that alias queries again.
        /// </summary>
        public UmbracoRelationType GetRelationType(string alias, ISession session)
        {
            if (alias.IsNullOrWhiteSpace())
            {
                return null;
            }

            if (RelTypeAliasToPkCache.ContainsKey(alias) == false)
            {
                var cmsRel = session.CreateCriteria<UmbracoRelationType>()
                           .Add(Restrictions.Eq("Alias", alias))
                           .SetMaxResults(1)
                           .UniqueResult<UmbracoRelationType>();
                if (cmsRel == null)
                {
                    return null;
                }

                // Only the primary key is cached. Later hits reload the entity through
                // session.Get, so the entity comes back attached to whatever session the caller
                // passes.
                RelTypeAliasToPkCache[alias] = cmsRel.Id;

                return cmsRel;
            }

            return session.Get<UmbracoRelationType>(RelTypeAliasToPkCache[alias]);
        }

        /// <summary>
        /// An identifier is treated as a relation-type alias when relation types have no unique ids
        /// or when its Id does not parse as a GUID. Otherwise it is looked up by GUID.
        /// </summary>
        public UmbracoRelationType GetRelationType(ItemIdentifier id, ISession session)
        {
            if (id == null || id.Id.IsNullOrWhiteSpace())
            {
                return null;
            }

            Guid gid;
            if (UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds == false || !Guid.TryParse(id.Id, out gid))
            {
                return GetRelationType(id.Id, session);                
            }
            return GetRelationType(gid, session);
        }

        /// <summary>
        /// Works like the alias lookup, but matches on UniqueId and uses the GUID-keyed cache.
        /// Guid.Empty returns null without a query.
        /// </summary>
        public UmbracoRelationType GetRelationType(Guid id, ISession session)
        {
            if (id == Guid.Empty)
            {
                return null;
            }

            if (RelTypeGuidToPkCache.ContainsKey(id) == false)
            {
                var cmsRel = session.CreateCriteria<UmbracoRelationType>()
                           .Add(Restrictions.Eq("UniqueId", id))
                           .SetMaxResults(1)
                           .UniqueResult<UmbracoRelationType>();
                if (cmsRel == null)
                {
                    return null;
                }

                RelTypeGuidToPkCache[id] = cmsRel.Id;

                return cmsRel;
            }

            return session.Get<UmbracoRelationType>(RelTypeGuidToPkCache[id]);
        }

        public IList<UmbracoRelationType> GetAllRelationTypes(ISession session)
        {
            var items = session.CreateCriteria<UmbracoRelationType>()
                .List<UmbracoRelationType>();
            return items;
        }

        public void UpdateRelationType(UmbracoRelationType destination, RelationType source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            // Drops the cached keys for the source's alias and GUID, so the next lookup by either
            // key queries again.
            if (RelTypeAliasToPkCache.ContainsKey(source.Alias))
            {
                RelTypeAliasToPkCache.Remove(source.Alias);
            }
            if (RelTypeGuidToPkCache.ContainsKey(source.UniqueId))
            {
                RelTypeGuidToPkCache.Remove(source.UniqueId);
            }

            // The alias is copied only when relation types have unique ids. Without them,
            // GetRelationType(ItemIdentifier) finds a type by its alias, so the alias is left
            // unchanged.
            if (UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds)
            {
                destination.Alias = source.Alias;
            }            
            destination.Name = source.RelationTypeName;
            destination.ChildObjectType = source.ChildObjectType;
            destination.ParentObjectType = source.ParentObjectType;
            destination.Dual = source.Bidirectional;
        }

        /// <summary>
        /// Throws ArgumentNullException if any argument is null. It then copies the relation's
        /// fields and the ids of the child and parent nodes onto cmsRelation. It does not save
        /// anything.
        /// </summary>
        public void UpdateRelation(Relation relation, UmbracoRelation cmsRelation, UmbracoRelationType relType, UmbracoNode child, UmbracoNode parent)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            if (cmsRelation == null)
            {
                throw new ArgumentNullException("cmsRelation");
            }

            if (relType == null)
            {
                throw new ArgumentNullException("relType");
            }

            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            
            cmsRelation.UmbracoRelationType = relType;
            cmsRelation.Comment = relation.Comment;
            cmsRelation.Datetime = relation.DateTime;
            cmsRelation.ChildId = child.Id;
            cmsRelation.ParentId = parent.Id;
        }

      

        /// <summary>
        /// The key combines the class name with a suffix, so every RelationHelper that shares an
        /// ExecutionContext shares one map. GetOrAdd creates the empty dictionary on first access.
        /// </summary>
        private Dictionary<string, int> RelTypeAliasToPkCache
        {
            get { return (Dictionary<string, int>)ExecutionContext.ContextCache.GetOrAdd(typeof(RelationHelper).Name + "RelTypeAliasToPkCache", x => new Dictionary<string, int>()); }
        }

        private Dictionary<Guid, int> RelTypeGuidToPkCache
        {
            get { return (Dictionary<Guid, int>)ExecutionContext.ContextCache.GetOrAdd(typeof(RelationHelper).Name + "RelTypeGuidToPkCache", x => new Dictionary<Guid, int>()); }
        }
        
    }
}
