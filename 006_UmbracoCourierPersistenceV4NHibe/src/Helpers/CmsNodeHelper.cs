/*
 * Builds, finds and reparents UmbracoNode rows through an NHibernate ISession. Create fills in a
 * new node as a level-1 child of root node id -1 with path "-1". SaveAndSetPath then saves the
 * node if needed so it has an Id, and rebuilds Path and Level from its parent. The GetNode
 * overloads look nodes up by unique id, database id, text or item identifier, optionally narrowed
 * by NodeObjectType, and return null when nothing matches. TryUpdateParentNode combines these
 * steps to move a node under another parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;
using Umbraco.Courier.Core.Helpers;
using NHibernate.Criterion;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class CmsNodeHelper
    {
        /// <summary>
        /// User 0 and parent -1 come from session.Load rather than a query. Path and Level are
        /// placeholders until SaveAndSetPath runs.
        /// </summary>
        public static UmbracoNode Create(string name, Guid uniqueId, Guid nodeObjectType, ISession session)
        {
            return new UmbracoNode()
            {
                UniqueId = uniqueId,
                Text = name,
                CreateDate = DateTime.Now,
                NodeObjectType = nodeObjectType,
                User = session.Load<UmbracoUser>(0),
                SortOrder = 1,
                Path = "-1",
                Level = 1,
                ParentUmbracoNode = session.Load<UmbracoNode>(-1)
            };
        }

        public static UmbracoNode SaveAndSetPath(UmbracoNode node, ISession session)
        {
            // Saves only when Id is not yet positive, so node.Id is assigned before it is appended
            // to the path below.
            if(node.Id <= 0)
                session.Save(node);

            Logging._Debug("Saving new path... xx");
            // Example: a parent with Path "-1,1050" and Level 2, plus a node Id of 1062, gives
            // Path "-1,1050,1062" and Level 3.
            if (node.ParentUmbracoNode.Id > 0)
            {
                string path = node.ParentUmbracoNode.Path;
                path = path + @"," + node.Id;
                Logging._Debug("New path: " + path);
                node.Path = path;
                node.Level = (short)(node.ParentUmbracoNode.Level + 1);
            }
            else if (node.ParentUmbracoNode.Id == -1)
            {
                // Children of root -1 get Path "-1,<Id>" and Level 1. A parent Id of 0 or below
                // other than -1 leaves Path and Level unchanged.
                node.Path = "-1," + node.Id.ToString();
                node.Level = 1;
            }
            return node;
        }

        public static UmbracoNode GetNode(Guid uniqueId, ISession session)
        {
            // Matches on UniqueId alone, across every object type. FirstOrDefault takes the first
            // matching row, or null if none match.
            var existingNode = session.CreateCriteria<UmbracoNode>()
                 .Add(Restrictions.Eq(@"UniqueId", uniqueId)).List<UmbracoNode>().FirstOrDefault();
            return existingNode;
        }

        public static UmbracoNode GetNode(Guid uniqueId, Guid nodeObjectType, ISession session)
        {
            var existingNode = session.CreateCriteria<UmbracoNode>()
                 .Add(Restrictions.Eq(@"UniqueId", uniqueId)).Add(Restrictions.Eq(@"NodeObjectType", nodeObjectType)).List<UmbracoNode>().FirstOrDefault();
            return existingNode;
        }

        public static UmbracoNode GetNode(int id, Guid nodeObjectType, ISession session)
        {
            var existingNode = session.CreateCriteria<UmbracoNode>()
                           .Add(Restrictions.Eq(@"Id", id)).Add(Restrictions.Eq(@"NodeObjectType", nodeObjectType)).List<UmbracoNode>().FirstOrDefault();
            return existingNode;
        }

        public static List<UmbracoNode> GetNodeChildren(Guid uniqueId, Guid nodeObjectType, ISession session)
        {
            // Guid.Empty stands for the root and returns the top-level nodes of the given type,
            // whose parent Id is -1.
            if (uniqueId == Guid.Empty)
            {
                var nodes = session.CreateCriteria<UmbracoNode>()
                    .Add(Restrictions.Eq(@"ParentUmbracoNode.Id", -1))
                    .Add(Restrictions.Eq(@"NodeObjectType", nodeObjectType)).List<UmbracoNode>();

                return nodes.ToList();
            }
            else
            {
                // The parent lookup and its ChildUmbracoNodes do not filter by nodeObjectType. An
                // unknown uniqueId gives an empty list.
                var parentNode = GetNode(uniqueId, session);
                if (parentNode != null)
                    return parentNode.ChildUmbracoNodes.ToList();
                else
                    return new List<UmbracoNode>();
            }
        }

        public static UmbracoNode GetNode(int id, ISession session)
        {
            // session.Get returns null when no row has this id.
            var existingNode = session.Get<UmbracoNode>(id);
            return existingNode;
        }

        public static UmbracoNode GetNode(ItemIdentifier itemId, ISession session)
        {
            Guid uniqueId;
            // Looks up only identifiers whose Id parses as a Guid; any other identifier returns
            // null.
            if (Guid.TryParse(itemId.Id, out uniqueId))
            {
                return GetNode(uniqueId, session);
            }
            return null;
        }

        public static UmbracoNode GetNode(string text, Guid nodeObjectType, ISession session)
        {
            var existingNode = session.CreateCriteria<UmbracoNode>()
                 .Add(Restrictions.Eq(@"Text", text)).Add(Restrictions.Eq(@"NodeObjectType", nodeObjectType)).List<UmbracoNode>().FirstOrDefault();
            return existingNode;
        }

        public static UmbracoNode TryUpdateParentNode(UmbracoNode node, Guid parentUniqueId, ISession session)
        {
            // Falls back to root node -1 when no node has the given parent unique id.
            node.ParentUmbracoNode = GetNode(parentUniqueId, session) ?? session.Load<UmbracoNode>(-1);
            SaveAndSetPath(node, session);
            session.SaveOrUpdate(node);
            return node;
        }
    }
}
