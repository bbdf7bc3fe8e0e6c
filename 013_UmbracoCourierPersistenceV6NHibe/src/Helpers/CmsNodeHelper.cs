using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class CmsNodeHelper : DataHelperBase
    {
        public CmsNodeHelper(ExecutionContext executionContext)
            : base(executionContext)
        {
        }

        /// <summary>
        /// Builds an unsaved node under the root (-1); it has no id until SaveAndSetPath saves it.
        /// An empty uniqueId gets a fresh guid.
        /// </summary>
        public UmbracoNode Create(string name, Guid uniqueId, Guid nodeObjectType, ISession session)
        {
            if (session == null) throw new ArgumentNullException("session");
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Value cannot be null or whitespace.", "name");

            var node = new UmbracoNode()
            {
                UniqueId = (uniqueId == Guid.Empty) ? Guid.NewGuid() : uniqueId,
                Text = name,
                CreateDate = DateTime.Now,
                NodeObjectType = nodeObjectType,
                // Get, not Load: Load never returns null, so the missing-admin check below could not fire.
                User = session.Get<UmbracoUser>(0)
            };

            if (node.User == null)
            {
                //something really strange has happened here, if we don't find an admin user in the database then something
                //has gone wrong very early (since the front page node is relying on it also)
                throw new InvalidOperationException("No admin user found in the database, cannot proceed to create a node");
            }

            //ParentId is -1, the path will become -1,{nodId} after saving, hence level is 1
            node.SortOrder = 1;
            // Placeholder path; SaveAndSetPath replaces it with "-1,{id}" once the id is known.
            node.Path = "-1";
            node.Level = 1;
            node.ParentUmbracoNode = session.Load<UmbracoNode>(-1);

            //This node is being recreated, it's possible that it's text & guid map to another id in the dictionary so we
            // need to clear the cache just in case
            ClearTxtToIdCache(node);

            return node;
        }


        /// <summary>
        /// The node must have a parent assigned. A new node (Id 0) is saved first so its id can be
        /// appended to the path.
        /// </summary>
        public UmbracoNode SaveAndSetPath(UmbracoNode node, ISession session)
        {
            if (node.Id == 0)
            {
                //this node is a new node, we need to save it first for it to have an Id.
                session.Save(node);
            }

            // Parent ids above zero are ordinary nodes and take their path from the parent; -1 is
            // the root; any other id, such as an unsaved parent with 0, is rejected.
            if (node.ParentUmbracoNode.Id > 0)
            {
                SetPath(node, true, session);
            }
            else if (node.ParentUmbracoNode.Id == -1)
            {
                // For example node 1050 at the root gets path "-1,1050" and level 1.
                node.Path = string.Concat("-1,", node.Id);
                node.Level = 1;
            }
            else
            {
                //this would be a grave error in this class, all parents need to be assigned when this is called
                // whatever the caller did to get to this point is wrong.
                throw new InvalidOperationException(string.Format(
                    "The current node: {0}, does not have a persisted parent: '{1}' its Id has not been assigned, this will result in a corrupt Path/Level",
                    node.Id, node.ParentUmbracoNode.Id));
            }
            
            //This node is being recreated, it's possible that it's text & guid map to another id in the dictionary so we
            // need to clear the cache just in case
            ClearTxtToIdCache(node);

            return node;
        }

        /// <summary>
        /// Builds path as parent path plus own id and level as parent level plus one. With
        /// tryRefresh true a failed check reloads the parent once and retries; the retry passes
        /// false so it cannot loop and only logs the warning.
        /// </summary>
        private static void SetPath(UmbracoNode node, bool tryRefresh, ISession session)
        {
            var parentPath = node.ParentUmbracoNode.Path;

            //append node Id to the parent path
            parentPath = String.Concat(parentPath, ",", node.Id);
            node.Path = parentPath;

            //update the node level
            node.Level = (short)(node.ParentUmbracoNode.Level + 1);

            //we need to ensure that the path is valid
            if (ValidatePath(node, (tryRefresh == false)) == false)
            {
                //then the node wasn't saved or the path is wrong.
                //The lingering session context could have stale data in it (i.e. the path is a value that it previously was),
                // so we need to reload the node's parent data and try again, below queries will force reloading from the database even if
                // it is cached in the context.
                if (tryRefresh)
                {
                    CourierLogHelper.Warn<CmsNodeHelper>(string.Format("The compiled path is invalid for node {0}, reloading the data and trying again...", node.Id));

                    //refresh the node from the database (will re-query to get the data)
                    session.Refresh(node.ParentUmbracoNode);                    
                                            
                    SetPath(node, false, session);
                }
            }
        }

        /// <summary>
        /// A path is valid when it ends with ",{id}" and, below the root, contains ",{parentId},".
        /// Root children are only checked for the ending.
        /// </summary>
        private static bool ValidatePath(UmbracoNode node, bool logWarning)
        {
            if (node.Path.EndsWith(String.Concat(",", node.Id)) == false
                //if the node.ParentUmbracoNode.Id is -1 this is the root, so the path can be -1,{nodeId} only
                || (node.ParentUmbracoNode.Id != -1 && node.Path.Contains(string.Concat(",", node.ParentUmbracoNode.Id, ",")) == false))
            {
                if (logWarning)
                {
                    CourierLogHelper.Warn<CmsNodeHelper>(string.Format("The path is not set correctly for node {0} which has parent {1}, the path result is {2}, the parent path is {3}",
                        node.Id,
                        node.ParentUmbracoNode.Id,
                        node.Path,
                        node.ParentUmbracoNode.Path));
                }

                return false;
            }
            return true;
        }


        /// <summary>
        /// Resolves the guid to an id through DatabasePersistence first; 0 means unknown and yields
        /// null.
        /// </summary>
        public UmbracoNode GetNode(Guid uniqueId, ISession session)
        {
            if (uniqueId == Guid.Empty) return null;

            var id = ExecutionContext.DatabasePersistence.GetNodeId(uniqueId);

            if (id != 0)
            {
                return session.Get<UmbracoNode>(id);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the node exists but has another object type or none.
        /// </summary>
        public UmbracoNode GetNode(Guid uniqueId, Guid nodeObjectType, ISession session)
        {
            var id = ExecutionContext.DatabasePersistence.GetNodeId(uniqueId);
            if (id != 0)
            {
                var node = session.Get<UmbracoNode>(id);
                if (node != null && node.NodeObjectType.HasValue && node.NodeObjectType.Value == nodeObjectType)
                {
                    return node;
                }
            }
            return null;
        }

        public UmbracoNode GetNode(int id, Guid nodeObjectType, ISession session)
        {
            if (id == 0) { return null; }
            var node = session.Get<UmbracoNode>(id);
            if (node == null) return null;
            if (node.NodeObjectType.HasValue && node.NodeObjectType.Value == nodeObjectType)
            {
                return node;
            }
            return null;
        }

        /// <summary>
        /// An empty guid lists the children of the root (-1) of the given type. Lookup errors are
        /// logged and give an empty list, not an exception.
        /// </summary>
        public IList<UmbracoNode> GetNodeChildren(Guid uniqueId, Guid nodeObjectType, ISession session)
        {
            if (uniqueId == Guid.Empty)
            {
                var rootChildren = session.CreateCriteria<UmbracoNode>()
                    .Add(Restrictions.Eq("ParentUmbracoNode.Id", -1))
                    .Add(Restrictions.Eq("NodeObjectType", nodeObjectType))
                    .List<UmbracoNode>();

                return rootChildren;
            }
            try
            {
                var nodeId = ExecutionContext.DatabasePersistence.GetNodeId(uniqueId, nodeObjectType);
                if (nodeId != 0)
                {
                    var children = session.CreateCriteria<UmbracoNode>()
                        .Add(Restrictions.Eq("ParentUmbracoNode.Id", nodeId))
                        .Add(Restrictions.Gt("Id", 0))
                        .Add(Restrictions.Eq("NodeObjectType", nodeObjectType))
                        .List<UmbracoNode>();

                    return children;
                }
            }
            catch (Exception ex)
            {
                CourierLogHelper.Error<CmsNodeHelper>("An error occurred in GetNodeChildren", ex);
            }
            return new List<UmbracoNode>();
        }

        public UmbracoNode GetNode(int id, ISession session)
        {
            if (id == 0) { return null; }

            return session.Get<UmbracoNode>(id);
        }

        public UmbracoNode GetNode(ItemIdentifier itemId, ISession session)
        {
            Guid id;
            if (Guid.TryParse(itemId.Id, out id))
            {
                return GetNode(id, session);
            }
            return null;
        }

        /// <summary>
        /// Shared per execution context through ContextCache, so every helper instance in the same
        /// context sees the same map.
        /// </summary>
        private Dictionary<Tuple<string, Guid>, int> TxtAndObjTypeToIdCache
        {
            get
            {
                return (Dictionary<Tuple<string, Guid>, int>)ExecutionContext.ContextCache.GetOrAdd(
                    typeof(CmsNodeHelper).Name + "TxtAndObjTypeToIdCache",
                    x => new Dictionary<Tuple<string, Guid>, int>());
            }
        }

        /// <summary>
        /// Only the id is cached, so later calls still fetch the node through the session. A miss
        /// is never cached, so a missing name is queried again each time. If several nodes share
        /// name and type, the first one found is kept.
        /// </summary>
        public UmbracoNode GetNode(string text, Guid nodeObjectType, ISession session)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                CourierLogHelper.Warn<CmsNodeHelper>("Cannot query for a node with an empty text/name");
                return null;
            }

            var key = new Tuple<string, Guid>(text, nodeObjectType);
            if (TxtAndObjTypeToIdCache.ContainsKey(key) == false)
            {
                var node = session.CreateCriteria<UmbracoNode>()
                    .Add(Restrictions.Eq("Text", text))
                    .Add(Restrictions.Eq("NodeObjectType", nodeObjectType))
                    .SetMaxResults(1)
                    .UniqueResult<UmbracoNode>();
                if (node == null)
                {
                    return null;
                }
                TxtAndObjTypeToIdCache[key] = node.Id;
                return node;
            }
            //we know it exists in the cache now
            return session.Get<UmbracoNode>(TxtAndObjTypeToIdCache[key]);
        }

        /// <summary>
        /// This method ensures the correct save routine is performed for updating a node's parent
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parentUniqueId"></param>
        /// <param name="session"></param>
        public void TryUpdateParentNode(UmbracoNode node, Guid parentUniqueId, ISession session)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (session == null) throw new ArgumentNullException("session");

            if (parentUniqueId == Guid.Empty)
            {
                //this will be the root node and his parent will always be -1
                node.ParentUmbracoNode = session.Load<UmbracoNode>(-1);
            }
            else
            {
                if (node.ParentUmbracoNode == null || node.ParentUmbracoNode.UniqueId != parentUniqueId)
                {
                    //if the parent is null or if the parent's guID has changed, we need to lookup and update our parent node
                    var parentNode = GetNode(parentUniqueId, session);
                    if (parentNode == null)
                    {
                        //I guess this could happen if a serialized version is restored where the parent doesn't exist but theory says that it would.
                        throw new InvalidOperationException(
                            string.Format("Could not find parent node {0}, this node's path/level will be in a corrupted state",
                            parentUniqueId));
                    }
                    node.ParentUmbracoNode = parentNode;
                }
            }

            // The path has to be rebuilt before Trashed is derived from it below.
            SaveAndSetPath(node, session);

            //If the path has -20 or -21 in it, then this is in the recycle bin
            node.Trashed = node.Path.Contains("-20,") || node.Path.Contains("-21,");
        }

        /// <summary>
        /// Drops the name/type entry so the next name lookup queries again instead of returning a
        /// stale id.
        /// </summary>
        private void ClearTxtToIdCache(UmbracoNode node)
        {
            if (node.NodeObjectType.HasValue)
            {
                var key = new Tuple<string, Guid>(node.Text, node.NodeObjectType.Value);
                if (TxtAndObjTypeToIdCache.ContainsKey(key))
                {
                    TxtAndObjTypeToIdCache.Remove(key);
                }
            }
        }
    }
}
