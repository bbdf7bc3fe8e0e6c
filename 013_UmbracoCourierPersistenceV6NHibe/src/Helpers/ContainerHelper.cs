using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
	/// <summary>
	/// Reads and writes umbracoNode rows that act as folders for document types and data types.
	/// </summary>
	public class ContainerHelper : DataHelperBase
	{
		private readonly CmsNodeHelper _nodeHelper;

		public ContainerHelper(ExecutionContext executionContext)
			: base(executionContext)
		{
			_nodeHelper = new CmsNodeHelper(executionContext);
		}

		/// <summary>
		/// Creates a new UmbracoNode
		/// </summary>
		/// <param name="container">The definition of the node to create.</param>
		/// <param name="nodeObjectType">The object type for the object (Folder or Metadata Container).</param>
		/// <param name="session">The session to use for the operations.</param>
		/// <returns>The created UmbracoNode with definition members populated.</returns>
		public UmbracoNode Create(Container container, Guid nodeObjectType, ISession session)
		{
			if (container == null) throw new ArgumentNullException("container");
			if (session == null) throw new ArgumentNullException("session");

			// CmsNodeHelper creates the node with the container's name and UniqueId; Update then
			// sets the parent and saves.
			var node = _nodeHelper.Create(container.Name, container.UniqueId, nodeObjectType, session);

			return Update(container, node, session);
		}

		/// <summary>
		/// Updates an existing UmbracoNode
		/// </summary>
		/// <param name="container">The container (usually a folder) to use to update the node.</param>
		/// <param name="node">The existing UmbracoNode to update.</param>
		/// <param name="session">The session to use for the update.</param>
		/// <returns>The updated UmbracoNode copy.</returns>
		public UmbracoNode Update(Container container, UmbracoNode node, ISession session)
		{
			if (container == null) throw new ArgumentNullException("container");
			if (node == null) throw new ArgumentNullException("node");
			if (session == null) throw new ArgumentNullException("session");

			node.Text = container.Name;

			// The node is saved and its path set only when a ParentId is given; a container
			// without one is returned unsaved.
			if (container.ParentId != null)
			{
				var existing = GetByGuid(container.ParentId.Value, session);
				// An unknown parent Guid leaves the current parent in place but still saves the
				// node.
				if (existing != null)
				{
					node.ParentUmbracoNode = existing;
				}
				_nodeHelper.SaveAndSetPath(node, session);
			}

			return node;
		}

		/// <summary>
		/// Gets an UmbracoNode by the node's UniqueId Guid.
		/// </summary>
		/// <param name="guid">The Guid to search by.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>The matching UmbracoNode.</returns>
		public UmbracoNode GetByGuid(Guid guid, ISession session)
		{
			// Guid.Empty returns null without querying; session is not checked for null.
			if (guid == Guid.Empty) return null;
			var target = session.CreateCriteria<UmbracoNode>("un")
			                    .Add(Restrictions.Eq("un.UniqueId", guid))
			                    .SetMaxResults(1)
			                    .UniqueResult<UmbracoNode>();
			return target;
		}

		/// <summary>
		/// Gets an UmbracoNode by it's unique integer Id.
		/// </summary>
		/// <param name="id">The integer Id to search by.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>The information returned in the UmbracoNode, or null if no match is found.</returns>
		public UmbracoNode Get(int id, ISession session)
		{
			// Id 0 returns null without querying.
			if (id == 0) return null;
			var target = session.CreateCriteria<UmbracoNode>("un")
			                    .Add(Restrictions.Eq("un.Id", id))
			                    .SetMaxResults(1)
			                    .UniqueResult<UmbracoNode>();
			return target;
		}

		/// <summary>
		/// Gets all of the nodes of a certain type.
		/// </summary>
		/// <param name="containerType">The UmbracoNodes NodeObjectType to search for.</param>
		/// <param name="session">The session to perform the operation on.</param>
		/// <returns>The list of matching UmbracoNodes.</returns>
		public IList<UmbracoNode> GetAll(Guid containerType, ISession session)
		{
			// Guid.Empty returns an empty list without querying.
			if (containerType == Guid.Empty) return new List<UmbracoNode>();
			var containers = session.CreateCriteria<UmbracoNode>("un")
			                        .Add(Restrictions.Eq("un.NodeObjectType", containerType))
			                        .List<UmbracoNode>
				();
			return containers;
		}

		/// <summary>
		/// Puts a document type within a specific folder
		/// </summary>
		/// <param name="parentId">The folder to place the doctype into.</param>
		/// <param name="ct">The doctype to move within the folder.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>An updated doctype.</returns>
		public CmsContentType PutInContainer(Guid parentId, CmsContentType ct, ISession session)
		{
			var parent = GetByGuid(parentId, session);
			// An unknown parentId leaves the doctype where it is. The path is built from the
			// parent's path plus this node's Id, for example "-1,1050" becomes "-1,1050,1075" for
			// node 1075.
			if (parent != null)
			{
                // Only this node's path changes; the paths of its descendants are not updated
                // here, and nothing is saved.
                ct.UmbracoNode.Path = parent.Path + "," + ct.UmbracoNode.Id;
                ct.UmbracoNode.ParentUmbracoNode = parent;
			}

			return ct;
		}

		/// <summary>
		/// Puts a data type within a specific folder
		/// </summary>
		/// <param name="parentId">The folder to place the data type into.</param>
		/// <param name="dt">The data type to move within the folder.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>An updated datatype.</returns>
		public CmsDataType PutInContainer(Guid parentId, CmsDataType dt, ISession session)
		{
		    var parent = GetByGuid(parentId, session);
            if (parent != null)
            {
                // Same rule as for doctypes: the path is set from the parent's path, and the data
                // type is unchanged when no parent is found.
                dt.UmbracoNode.Path = parent.Path + "," + dt.UmbracoNode.Id;
                dt.UmbracoNode.ParentUmbracoNode = parent;
            }

            return dt;
		}
	}
}
