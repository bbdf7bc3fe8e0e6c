/*
 * Reads, removes and builds tag data for content nodes through an NHibernate session, keeping two
 * lookups in the execution context's shared cache: whether a node id has any tag relations, and
 * each node's tags grouped by property type alias. Tag reads go through the nested TagsQuery,
 * which builds raw SQL and also turns each result row into a CmsTag paired with its alias. Once a
 * node's tags change, ClearTagCache has to run so later reads go back to the database.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class TagHelper : DataHelperBase
    {
        public TagHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }

        public bool NodeHasTags(UmbracoNode node, ISession session)
        {
            // Both true and false answers are cached, so a node first seen with no tags still
            // reads as untagged until ClearTagCache drops its id.
            if (NodeHasTagsCache.ContainsKey(node.Id) == false)
            {
                // The row count projection returns how many relation rows point at the node, for
                // example 3 rows gives true and 0 rows gives false.
                var hasTags = session.CreateCriteria<CmsTagRelationship>()
                    .Add(Restrictions.Eq("NodeId", node.Id))
                    .SetProjection(Projections.RowCount())
                    .UniqueResult<int>() > 0;

                //add the item to the cache
                NodeHasTagsCache.Add(node.Id, hasTags);

                return hasTags;
            }

            //retreive the item from the cache
            return NodeHasTagsCache[node.Id];
        }

        public IEnumerable<CmsTagRelationship> GetTagRelations(Guid nodeUniqueId, ISession session)
        {
            // A node id of 0 means the unique id could not be resolved to a node.
            var nodeId = ExecutionContext.DatabasePersistence.GetNodeId(nodeUniqueId);

            //if there is no node associated with this id, then there isn't any relations to return (this would have bee queued for deletion)
            if (nodeId == 0)
            {
                return Enumerable.Empty<CmsTagRelationship>();
            }

            // This list is not cached, so each call queries the relationship table again.
            var relations = session.CreateCriteria<CmsTagRelationship>()
                .Add(Restrictions.Eq("NodeId", nodeId))
                .List<CmsTagRelationship>();

            return relations;
        }

        public void RemoveTagRelations(IEnumerable<CmsTagRelationship> relations, ISession session)
        {
            //NOTE: I cannot delete anything in tags or propertydata/tagproperties table since we already lost that information!
            foreach (var relation in relations)
            {
                // Only the relation rows are marked for deletion in the session; the tags
                // themselves are left in place.
                session.Delete(relation);
            }
        }

        /// <summary>
        /// The two caches use different keys, so the caller passes both the node's unique id and
        /// its integer id.
        /// </summary>
        public void ClearTagCache(Guid nodeUniqueId, int id)
        {    
            //clear the item cache
            if(IdToTagsCache.ContainsKey(nodeUniqueId))
            {
                IdToTagsCache.Remove(nodeUniqueId);
            }

            //clear any items that don't have tags since this node is being updated with tags now
            if(NodeHasTagsCache.ContainsKey(id))
            {
                NodeHasTagsCache.Remove(id);
            }
        }

        /// <summary>
        /// The dictionary is stored in the context cache under the key "TagHelperIdToTagsCache", so
        /// every TagHelper sharing this ExecutionContext reads and writes the same instance.
        /// </summary>
        private Dictionary<Guid, Dictionary<string, CmsTag[]>> IdToTagsCache
        {
            get
            {
                return (Dictionary<Guid, Dictionary<string, CmsTag[]>>)
                    ExecutionContext.ContextCache.GetOrAdd(
                    typeof(TagHelper).Name + "IdToTagsCache",
                    x => new Dictionary<Guid, Dictionary<string, CmsTag[]>>());
            }
        }

        private Dictionary<int, bool> NodeHasTagsCache
        {
            get
            {
                return (Dictionary<int, bool>)
                    ExecutionContext.ContextCache.GetOrAdd(
                    typeof(TagHelper).Name + "NodeHasTagsCache",
                    x => new Dictionary<int, bool>());
            }
        }

        public IDictionary<string, CmsTag[]> GetTags(Guid nodeUniqueId, ISession session)
        {
            // A cached entry covers every alias of the node, and an empty dictionary is cached the
            // same way when the node has no tags.
            if (IdToTagsCache.ContainsKey(nodeUniqueId))
            {
                return IdToTagsCache[nodeUniqueId];    
            }

            // Passing null aliases makes the SQL return tags for all property types of the node.
            var result = session.CreateSQLQuery(TagsQuery.GetSql(null, nodeUniqueId, session))
                .SetResultTransformer(TagsQuery.Transformer)
                .List<TagsQuery.TagWithAlias>()
                .GroupBy(x => x.PropertyTypeAlias)
                .ToDictionary(
                    x => x.Key,
                    x => x.Select(t => t.Tag).ToArray());

            IdToTagsCache.Add(nodeUniqueId, result);

            return result;
        }

        /// <summary>
        /// Returns a collection of propertytype aliases with the tags that are associated for the given node
        /// </summary>
        /// <param name="nodeUniqueId"></param>
        /// <param name="propertyAliases"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public IDictionary<string, CmsTag[]> GetTags(Guid nodeUniqueId, string[] propertyAliases, ISession session)
        {
            // The result is not cached, because it depends on which aliases were requested.
            var result = session.CreateSQLQuery(TagsQuery.GetSql(propertyAliases, nodeUniqueId, session))
                .SetResultTransformer(TagsQuery.Transformer)
                .List<TagsQuery.TagWithAlias>()
                .GroupBy(x => x.PropertyTypeAlias)
                .ToDictionary(
                    x => x.Key,
                    x => x.Select(t => t.Tag).ToArray());

            return result;
        }

        public CmsTag GetTag(string tag, string group, ISession session)
        {
            // With at most one row requested, UniqueResult returns the first matching tag or null
            // when no tag has this name and group.
            var exists = session.CreateCriteria<CmsTag>()
                                .Add(Restrictions.Eq("Tag", tag))
                                .Add(Restrictions.Eq("Group", group))
                                .SetMaxResults(1)
                                .UniqueResult<CmsTag>();

            return exists;
        }

        public CmsTag GetTag(int tagId, ISession session)
        {
            return session.Get<CmsTag>(tagId);
        }

        /// <summary>
        /// The new CmsTag is only built here and is not attached to the session, so the caller
        /// still has to save it.
        /// </summary>
        public CmsTag Create(Tag tag, ISession session)
        {
            var item = new CmsTag
            {
                Tag = tag.Name,
                Group = tag.Group,
                ParentId = null
            };

            return item;
        }


        /// <summary>
        /// One static instance serves as the result transformer, and the private constructor keeps
        /// other instances from being made.
        /// </summary>
        private class TagsQuery : IResultTransformer
        {
            private TagsQuery()
            {
            }

            public class TagWithAlias
            {
                public CmsTag Tag { get; set; }
                public string PropertyTypeAlias { get; set; }
            }
            
            public static string GetSql(IEnumerable<string> propertyTypeAlias, Guid uniqueNodeId, ISession session)
            {
                // Placeholder {0} takes the quoted alias list, {1} the node's unique id and {2}
                // the dialect-quoted group column, since group is a reserved word in SQL.
                const string sql = @"SELECT cmsTags.id, cmsTags.{2}, cmsTags.tag, cmsPropertyType.Alias
FROM cmsTags
INNER JOIN cmsTagRelationship ON 
cmsTagRelationship.tagId = cmsTags.id
INNER JOIN cmsPropertyType ON
cmsPropertyType.id = cmsTagRelationship.propertyTypeId
INNER JOIN umbracoNode ON
umbracoNode.id = cmsTagRelationship.nodeId
WHERE umbracoNode.uniqueID = '{1}'
AND cmsPropertyType.Alias in ({0})";

                var dialect = session.GetSessionImplementation().Factory.Dialect;

                string retAsSql;
                if (propertyTypeAlias == null)
                {
                    // The dummy alias lets the format call fill every placeholder, and the string
                    // is then cut just before "AND cmsPropertyType", so the query ends at the
                    // unique id filter.
                    propertyTypeAlias = new List<string> { "temp" }; //do this in order to get proper formatting for the in clause below
                    retAsSql = string.Format(sql, string.Join(",", propertyTypeAlias.Select(x => "'" + x + "'")), uniqueNodeId, dialect.QuoteForColumnName("group"));
                    //remove the property type alias in clause if not of the nothing filtered list
                    retAsSql = retAsSql.Substring(0, retAsSql.IndexOf("AND cmsPropertyType", StringComparison.Ordinal));
                }
                else
                {
                    // Each alias is wrapped in single quotes with any embedded quote doubled, and
                    // a null alias becomes an empty string; for example O'Neil becomes 'O''Neil'.
                    retAsSql = string.Format(sql, string.Join(",", propertyTypeAlias.Select(x => "'" + (x ?? string.Empty).Replace("'", "''") + "'")), uniqueNodeId, dialect.QuoteForColumnName("group"));
                }

            return retAsSql;
            }

            public IList TransformList(IList collection)
            {
                // The list is returned as it is, because each row was already shaped by
                // TransformTuple.
                return collection;
            }

            /// <summary>
            /// The tuple positions follow the SELECT column order: tag id, group, tag text, then
            /// property type alias.
            /// </summary>
            public object TransformTuple(object[] tuple, string[] aliases)
            {
                return new TagWithAlias
                {
                    Tag = new CmsTag { Id = (int)tuple[0], Group = (string)tuple[1], ParentId = null, Tag = (string)tuple[2]},
                    PropertyTypeAlias = (string)tuple[3],
                };
            }

            public static readonly TagsQuery Transformer = new TagsQuery();
        }
    }
}
