/*
 * Reads tag data through NHibernate criteria queries: the tag relationships of a node found by
 * GUID, and a single tag matched by text and group.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
	public class TagGroupHelper
	{
		public void SaveTagRelation(string tag, System.Guid nodeUniqueId)
		{
			var session = NHibernateProvider.GetCurrentSession();

		}

		public static List<CmsTagRelationship> GetTagsFromNode(System.Guid guid, ISession session)
		{
			var node = CmsNodeHelper.GetNode(guid, session);
			if (node != null)
			{
				var crits = session.CreateCriteria<CmsTagRelationship>()
				 .Add(Restrictions.Eq("NodeId", node.Id))
				 .List<CmsTagRelationship>();

				var resTags = crits.ToList();
				return resTags;

			}

			// Returns null when no node has the GUID; a node that exists but has no tags gives an
			// empty list.
			return null;
		}

		public static CmsTag GetTag(string tag, string group, ISession session)
		{
			// Both the text and the group must match, and the first row or null comes back.
			var cmsTag = session.CreateCriteria<CmsTag>()
				.Add(Restrictions.Eq("Tag", tag))
				.Add(Restrictions.Eq("Group", group))
				.List<CmsTag>( ).FirstOrDefault();

			return cmsTag;
		
		}
		

	}
}
