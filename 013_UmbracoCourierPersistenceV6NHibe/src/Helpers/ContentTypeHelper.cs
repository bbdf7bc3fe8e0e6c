using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    using EntityClasses;
    using global::NHibernate;

    /// <summary>
    /// The content type helper.
    /// </summary>
    public class ContentTypeHelper : DataHelperBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentTypeHelper"/> class.
        /// </summary>
        /// <param name="executionContext">
        /// The execution context.
        /// </param>
        public ContentTypeHelper(Courier.Core.ExecutionContext executionContext)
            : base(executionContext)
        {
            // The helpers are created once per instance from the same execution context, so they
            // share its context cache.
            ContentHelper = new ContentHelper(executionContext);
            NodeHelper = new CmsNodeHelper(executionContext);
            ContainerHelper = new ContainerHelper(ExecutionContext);
        }

        /// <summary>
        /// Gets or sets the content helper.
        /// </summary>
        protected ContentHelper ContentHelper { get; private set; }

        /// <summary>
        /// Gets or sets the node helper.
        /// </summary>
        protected CmsNodeHelper NodeHelper { get; private set; }

        /// <summary>
        /// Gets or sets the container helper.
        /// </summary>
        protected ContainerHelper ContainerHelper { get; private set; }

        /// <summary>
        /// Gets all content types.
        /// </summary>
        /// <param name="umbracoNodeObjectType">
        /// The umbraco node object type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        public IList<CmsContentType> All(Guid umbracoNodeObjectType, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The inner join on UmbracoNode means that only content types with a node row of the
            // given object type are returned.
            var contentTypes = session.CreateCriteria<CmsContentType>("ct")
                           .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                           .Add(global::NHibernate.Criterion.Restrictions.Eq("un.NodeObjectType", umbracoNodeObjectType))
                           .List<CmsContentType>();
            return contentTypes;
        }

        /// <summary>
        /// Gets the content types with a specified parent.
        /// </summary>
        /// <param name="parentId">
        /// The Id.
        /// </param>
        /// <param name="umbracoNodeObjectType">
        /// The umbraco node object type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// A <see cref="List{CmsContentType}"/>
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        public IList<CmsContentType> All(ItemIdentifier parentId, Guid umbracoNodeObjectType, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // A null parent means no filter, and every content type of that object type is
            // returned.
            if (parentId == null)
            {
                return this.All(umbracoNodeObjectType, session);
            }

            var list = new List<CmsContentType>();
            // The parent is resolved within the given node object type. If no parent is found, the
            // result is an empty list, not all types.
            var parent = this.Get(parentId.Id, umbracoNodeObjectType, session);
            if (parent != null)
            {
                // Only direct children are returned; grandchildren are not included.
                list.AddRange(parent.ChildRelations.Select(x => x.ChildContentType));
            }

            return list;
        }        

        /// <summary>
        /// Get all the parent aliases for this child
        /// </summary>
        /// <param name="child">
        /// The child.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="child"/> is null
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        [Obsolete("This should not be used, use the NH Model mappings to navigate parent/children")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public List<CmsContentType> Parents(CmsContentType child, ISession session)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The parents are read through the mapped relations of the entity. The session is
            // checked but never used.
            return child.ParentRelations.Select(x => x.ParentContentType).ToList();
        }

        /// <summary>
        /// Gets the parent relations.
        /// </summary>
        /// <param name="child">
        /// The child.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="child"/> is null
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        [Obsolete("This should not be used, use the NH Model mappings to navigate parent/children")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IList<CmsContentType2ContentType> ParentRelations(CmsContentType child, ISession session)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // A copy of the relation collection is returned, so changes to the list do not touch
            // the mapped collection.
            return child.ParentRelations.ToList();
        }

        /// <summary>
        /// Gets the children of the parent alias.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="parent"/> is null
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        [Obsolete("This should not be used, use the NH Model mappings to navigate parent/children")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IList<CmsContentType2ContentType> ChildRelations(CmsContentType parent, ISession session)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // A copy of the collection is returned, so adding to or removing from the list does
            // not change the mapping.
            return parent.ChildRelations.ToList();
        }

        /// <summary>
        /// Gets the children of the parent alias.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="parent"/> is null
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        [Obsolete("This should not be used, use the NH Model mappings to navigate parent/children")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public List<CmsContentType> Children(CmsContentType parent, ISession session)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Only direct children are returned, read through the mapped relations.
            return parent.ChildRelations.Select(x => x.ChildContentType).ToList();
        }

        /// <summary>
        /// Gets a CmsContentType by id
        /// </summary>
        /// <param name="guid">
        /// guid
        /// </param>
        /// <param name="nodeObjectType">
        /// The node Object Type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsContentType"/>.
        /// </returns>
        public CmsContentType GetByGuid(Guid guid, Guid nodeObjectType, ISession session)
        {
            // An empty guid returns null without calling GetNodeId.
            if (guid == Guid.Empty)
            {
                return null;
            }

            int nodeId = ExecutionContext.DatabasePersistence.GetNodeId(guid, nodeObjectType);
            // Only a positive node id counts as found. Zero or a negative value returns null.
            if (nodeId > 0)
            {
                return Get(nodeId, session);
            }

            return null;
        }

        /// <summary>
        /// Gets a CmsContentType by id
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsContentType"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        public CmsContentType Get(int id, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Node id 0 is treated as "no content type" and returns null without a query.
            if (id == 0)
            {
                return null;
            }

            // The cache is keyed by node id (UmbracoNode.Id), but the value is the content type's
            // own Pk. The two ids differ, so a node id must never be passed to session.Get
            // directly.
            if (!ContentTypeIdToPkCache.ContainsKey(id))
            {
                var contentType = session.CreateCriteria<CmsContentType>("ct")
                                            .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                                            .Add(global::NHibernate.Criterion.Restrictions.Eq("un.Id", id))
                                            .SetMaxResults(1)
                                            .UniqueResult<CmsContentType>();

                // A miss is not cached, so a lookup for a type that does not exist queries again
                // every time.
                if (contentType == null)
                {
                    return null;
                }

                ContentTypeIdToPkCache[id] = contentType.Pk;
                return contentType;
            }
            // Both caches store the primary key, not the entity, so a cache hit loads through
            // session.Get on the current session. An object from an earlier session is never
            // handed back, and a hit can still return null if the row is gone.
            return session.Get<CmsContentType>(ContentTypeIdToPkCache[id]);
        }

        /// <summary>
        /// Gets a CmsContentType by ALIAS and node object type
        /// </summary>
        /// <param name="alias">
        /// The alias.
        /// </param>
        /// <param name="nodeObjectType">
        /// The node object type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsContentType"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null
        /// </exception>
        public CmsContentType Get(string alias, Guid nodeObjectType, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (string.IsNullOrWhiteSpace(alias))
            {
                return null;
            }

            // The alias and the node object type are cached together, because the same alias can
            // exist under different object types. The alias comparison follows Tuple equality, so
            // it is case-sensitive.
            var key = new Tuple<string, Guid>(alias, nodeObjectType);
            if (!ContentTypeAliasAndTypeToPkCache.ContainsKey(key))
            {
                var contentType = session.CreateCriteria<CmsContentType>("ct")
                                            .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                                            .Add(global::NHibernate.Criterion.Restrictions.Eq("ct.Alias", alias))
                                            .Add(global::NHibernate.Criterion.Restrictions.Eq("un.NodeObjectType", nodeObjectType))
                                            .SetMaxResults(1)
                                            .UniqueResult<CmsContentType>();

                // Misses are not cached here either, so a later call can find a type created
                // afterwards.
                if (contentType == null)
                {
                    return null;
                }

                // Add, unlike the indexer used by the other caches, throws on a duplicate key. It
                // depends on the ContainsKey check above having failed for this same key.
                ContentTypeAliasAndTypeToPkCache.Add(key, contentType.Pk);
                return contentType;
            }

            return session.Get<CmsContentType>(ContentTypeAliasAndTypeToPkCache[key]);
        }

        /// <summary>
        /// The get tab with alias.
        /// </summary>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="ct">
        /// The content type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsPropertyTypeGroup"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="ct"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public CmsPropertyTypeGroup GetPropertyGroupWithCaption(string caption, CmsContentType ct, ISession session)
        {
            if (ct == null)
            {
                throw new ArgumentNullException("ct");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The group is looked up by the content type's node id, not by its Pk.
            return GetPropertyGroupWithCaption(caption, ct.UmbracoNode.Id, session);
        }

        /// <summary>
        /// Gets the tab with alias.
        /// </summary>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="alias">
        /// The alias.
        /// </param>
        /// <param name="nodeTypeAlias">
        /// The node type alias.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsPropertyTypeGroup"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public CmsPropertyTypeGroup GetPropertyGroupWithCaption(string caption, string alias, Guid nodeTypeAlias, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var ct = this.Get(alias, nodeTypeAlias, session);
            if (ct == null)
            {
                return null;
            }

            // An unknown alias and object type pair returns null rather than throwing.
            return GetPropertyGroupWithCaption(caption, ct.UmbracoNode.Id, session);
        }

        private CmsPropertyTypeGroup GetPropertyGroupWithCaption(string caption, int ctNodeId, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The key pairs the caption with the content type's node id, so the same caption on
            // different types is cached separately. A null caption is a valid key.
            var key = new Tuple<string, int>(caption, ctNodeId);
            if (!PropertyGroupCaptionToIdCache.ContainsKey(key))
            {
                var propertyGroup = session.CreateCriteria<CmsPropertyTypeGroup>()
                                          .Add(global::NHibernate.Criterion.Restrictions.Eq("ContenttypeNodeId", ctNodeId))
                                          .Add(global::NHibernate.Criterion.Restrictions.Eq("Text", caption))
                                          .SetMaxResults(1)
                                          .UniqueResult<CmsPropertyTypeGroup>();

                // A group that is not found is not cached, and null is returned.
                if (propertyGroup == null)
                {
                    return null;
                }

                PropertyGroupCaptionToIdCache[key] = propertyGroup.Id;
                return propertyGroup;
            }

            return session.Get<CmsPropertyTypeGroup>(PropertyGroupCaptionToIdCache[key]);
        }

        /// <summary>
        /// Gets a property group.
        /// </summary>
        /// <param name="id">
        /// Then propertygroup id.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsPropertyTypeGroup"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public CmsPropertyTypeGroup GetPropertyGroup(int id, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // This is a plain primary-key load with no caching. It returns null when no group has
            // this id.
            return session.Get<CmsPropertyTypeGroup>(id);
        }

        /// <summary>
        /// Gets the content type of a content item.
        /// </summary>
        /// <param name="uniqueNodeId">
        /// The unique node id.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsContentType"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public CmsContentType GetContentTypeForContent(Guid uniqueNodeId, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // This overload of GetNodeId takes no object type, so any node with this unique id is
            // accepted. Zero means it was not found.
            int contentNodeId = ExecutionContext.DatabasePersistence.GetNodeId(uniqueNodeId);
            if (contentNodeId == 0)
            {
                return null;
            }

            var content = this.ContentHelper.Get(contentNodeId, session);
            if (content == null)
            {
                return null;
            }

            // CmsContentTypeId is resolved as a node id through Get(int), so it shares the node-id
            // cache.
            return this.Get(content.CmsContentTypeId, session);
        }

        /// <summary>
        /// Gets all property types for a specific content type
        /// </summary>
        /// <param name="ctId">
        /// the content type id
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// A <see cref="List{T}"/>, empty if the content type doesn't exist
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public List<CmsPropertyType> GetPropertyTypes(int ctId, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // A missing content type gives an empty list, not null, so callers that combine lists
            // over a hierarchy can skip absent ids.
            var ct = this.Get(ctId, session);
            if (ct == null)
            {
                return new List<CmsPropertyType>();
            }

            return ct.PropertyTypes.ToList();
        }

        /// <summary>
        /// Checks for null and returns a string.empty if so
        /// </summary>
        /// <param name="s">
        /// The s.
        /// </param>
        /// <returns>
        /// a safe string.
        /// </returns>
        protected static string Safe(string s)
        {
            // Both null and empty inputs come back as string.Empty, so the result is never null.
            return string.IsNullOrEmpty(s) ? string.Empty : s;
        }

        /// <summary>
        /// Returns a list if content type Ids including all parents, id is the top item
        /// </summary>
        /// <param name="nodeId">
        /// The node id.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// A list of integers for the ct hierarchy: child -> parent
        /// </returns>
        protected List<int> GetContentTypeHierarchyIds(int nodeId, ISession session)
        {
            // The cached list is returned by reference, so a caller that changes it changes the
            // cached hierarchy for the rest of the run.
            if (ContentTypeIdToCtHierarchyIdsCache.ContainsKey(nodeId))
            {
                return ContentTypeIdToCtHierarchyIdsCache[nodeId];
            }

            var containerIds = PerformGetContentTypeHierarchyIds(nodeId, new List<int>(), session);
            // The result is cached for the run. After parent relations change,
            // ClearContentTypeIdToCtHierarchyIdsCache must be called, or stale hierarchies and
            // composite property lists are returned.
            ContentTypeIdToCtHierarchyIdsCache[nodeId] = containerIds;
            return containerIds;
        }

        private static List<int> PerformGetContentTypeHierarchyIds(int nodeId, List<int> list, ISession session)
        {
            var relations = session.CreateCriteria<CmsContentType2ContentType>()
                                   .Add(global::NHibernate.Criterion.Restrictions.Eq("ChildId", nodeId))
                                   .List<CmsContentType2ContentType>();

            // The node is added before its parents are queried, so the starting id is always first
            // even when it has no parent relations.
            list.Add(nodeId);
            foreach (var cmsContentType2ContentType in relations)
            {
                // The same list is passed down, so ids collect depth-first, the child first and
                // then each parent chain in relation order. AddRange appends repeats, which the
                // Distinct below removes.
                list.AddRange(PerformGetContentTypeHierarchyIds(cmsContentType2ContentType.ParentId, list, session));
            }

            // Distinct keeps the first occurrence, so the order stays child to parent. Example:
            // type 5 with parent 3, whose parent is 1, gives [5, 3, 1]. A shared ancestor keeps
            // its earliest position.
            return list.Distinct().ToList();
        }

        /// <summary>
        /// Only the hierarchy cache is cleared. The id, alias and property-group caches keep their
        /// entries.
        /// </summary>
        internal void ClearContentTypeIdToCtHierarchyIdsCache()
        {
            ContentTypeIdToCtHierarchyIdsCache.Clear();
        }

        /// <summary>
        /// Gets a property type in a composite manner
        /// </summary>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <param name="propTypeAlias">
        /// The prop type alias.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// The <see cref="CmsPropertyType"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="ct"/>.
        /// Thrown if <paramref name="session"/> is null.
        /// Thrown if <paramref name="propTypeAlias"/> is null.
        /// </exception>
        public CmsPropertyType GetCompositePropertyType(CmsContentType ct, string propTypeAlias, ISession session)
        {
            if (ct == null)
            {
                throw new ArgumentNullException("ct");
            }

            if (propTypeAlias == null)
            {
                throw new ArgumentNullException("propTypeAlias");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The alias match ignores case, and the first hit wins. When a child and its parent
            // both define an alias, the child's property type is returned.
            return
                GetCompositePropertyTypes(ct, session)
                    .FirstOrDefault(x => x.Alias.Equals(propTypeAlias, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Gets a property type in a composite manner
        /// </summary>
        /// <param name="ctAlias">
        /// The content type alias
        /// </param>
        /// <param name="nodeObjectType">
        /// The node Object Type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// A list containing all composite property types for the content type hierarchy, in order of precedence
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public List<CmsPropertyType> GetCompositePropertyTypes(string ctAlias, Guid nodeObjectType, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var ct = this.Get(ctAlias, nodeObjectType, session);
            if (ct == null)
            {
                // An unknown alias is logged as a warning and yields an empty list instead of an
                // exception.
                CourierLogHelper.Warn<ContentTypeHelper>("GetPropertyTypesRecursively '{0}' was null. NodeObjectType {1}", () => ctAlias, () => nodeObjectType);
                return new List<CmsPropertyType>();
            }

            return GetCompositePropertyTypes(ct, session);
        }

        /// <summary>
        /// Gets a composite property list from a content type
        /// </summary>
        /// <param name="ct">
        /// The content type.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// A list containing all composite property types for the content type hierarchy, in order of precedence
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="ct"/> is null.
        /// Thrown if <paramref name="session"/> is null.
        /// </exception>
        public List<CmsPropertyType> GetCompositePropertyTypes(CmsContentType ct, ISession session)
        {
            if (ct == null)
            {
                throw new ArgumentNullException("ct");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The hierarchy ids are node ids, and GetPropertyTypes resolves each one through
            // Get(int), which also uses node ids. For a type that is not found, that call adds
            // nothing.
            var ctReversedHierarchy = this.GetContentTypeHierarchyIds(ct.NodeId, session);
            
            // Property types are concatenated in hierarchy order, the child's own first and then
            // inherited ones. Callers that pick the first match therefore get the nearest
            // definition of an alias.
            return ctReversedHierarchy.SelectMany(ctId => this.GetPropertyTypes(ctId, session)).ToList();
        }

        private Dictionary<int, List<int>> ContentTypeIdToCtHierarchyIdsCache
        {
            get { 
                // Every cache lives in ExecutionContext.ContextCache under the class name plus a
                // suffix, so all ContentTypeHelper instances in one run share it. The cast
                // requires ContextCache to be a ConcurrentDictionary<object, object>. GetOrAdd
                // creates each inner Dictionary once, but the inner Dictionary itself is a plain
                // one.
                return (Dictionary<int, List<int>>)((ConcurrentDictionary<object, object>)ExecutionContext.ContextCache).GetOrAdd(typeof(ContentTypeHelper).Name + "ContentTypeIdToCtHierarchyIds",
                    x => new Dictionary<int, List<int>>());
            }
        }

        private Dictionary<int, int> ContentTypeIdToPkCache
        {
            get
            {
                // The key suffix must stay distinct from the other caches' suffixes. Two
                // properties with the same key would get one object back and fail the cast.
                return (Dictionary<int, int>)((ConcurrentDictionary<object, object>)ExecutionContext.ContextCache).GetOrAdd(typeof(ContentTypeHelper).Name + "ContentTypeIdToPkCache",
                    x => new Dictionary<int, int>());
            }
        }

        private Dictionary<Tuple<string, Guid>, int> ContentTypeAliasAndTypeToPkCache
        {
            get
            {
                return (Dictionary<Tuple<string, Guid>, int>)((ConcurrentDictionary<object, object>)ExecutionContext.ContextCache).GetOrAdd(typeof(ContentTypeHelper).Name + "ContentTypeAliasAndTypeToPkCache",
                    x => new Dictionary<Tuple<string, Guid>, int>());
            }
        }

        private Dictionary<Tuple<string, int>, int> PropertyGroupCaptionToIdCache
        {
            get
            {
                return (Dictionary<Tuple<string, int>, int>)((ConcurrentDictionary<object, object>)ExecutionContext.ContextCache).GetOrAdd(typeof(ContentTypeHelper).Name + "PropertyGroupCaptionToIdCache",
                    x => new Dictionary<Tuple<string, int>, int>());
            }
        }
    }
}
