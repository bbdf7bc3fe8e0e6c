/*
 * Reads and writes relations between nodes through NHibernate LINQ queries. Reads match on the
 * parent node's GUID, taken from the item identifier's Id, and keep only relation types whose
 * alias is allowed. GetItemId turns a loaded relation's child back into a Courier item identifier.
 * SaveRelation resolves a relation type and a child node before building the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using ISession = NHibernate.ISession;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
	public class RelationHelper
	{
		public static List<UmbracoRelation> GetRelations(ItemIdentifier relationItemId, string[] allowedTypes, ISession session)
		{

			// Only relations whose type alias is in allowedTypes come back.
			var query = session.Query<UmbracoRelation>().Where(relation =>
				relation.Parent.UniqueId == Guid.Parse(relationItemId.Id)
				&& allowedTypes.Contains(relation.UmbracoRelationType.Alias));
				

			return query.ToList();
		}

		public static bool HasRelations(ItemIdentifier relationItemId, string[] allowedTypes, ISession session)
		{
			// Take(1) limits the query to one row, so the count is either 0 or 1.
			var query = session.Query<UmbracoRelation>().Where(x => x.Parent.UniqueId == Guid.Parse(relationItemId.Id)
				&& allowedTypes.Contains( x.UmbracoRelationType.Alias)).Take(1);

			return query.Count() > 0;
		}

		public static UmbracoRelationType GetRelationType(string alias, ISession session)
		{
			var query = session.Query<UmbracoRelationType>().Where(relationType => relationType.Alias == alias);
			return query.FirstOrDefault();
		}

		public static ItemIdentifier GetItemId(UmbracoRelation relation)
		{
			// This is null when the child object type has no Courier provider, and the method then
			// returns null.
			var itemProviderId = NodeObjectTypes.GetCourierProviderFromNodeObjectType(relation.UmbracoRelationType.ChildObjectType);
			if (itemProviderId.HasValue)
			{
				return new ItemIdentifier(relation.Child.UniqueId.ToString(), itemProviderId.Value);
			}
			return null;
		}

		public static void SaveRelation(UmbracoNode parent, Relation relation, ISession session)
		{
			var relationType = GetRelationType(relation.RelationTypeAlias, session);
			var child = CmsNodeHelper.GetNode(relation.ItemId, session);

			// If either the relation type alias or the child item is not found, nothing is saved
			// and no error is raised.
			if (relationType != null && child != null) { 

				var nodeReln = new UmbracoRelation();
				nodeReln.UmbracoRelationType = relationType;
				nodeReln.Comment = relation.Comment;
				nodeReln.Datetime = relation.DateTime;
				nodeReln.Child = child;
				nodeReln.Parent = parent;

				session.Save(nodeReln);
			}
		}
	}
}
