/*
 * Finds tags by text and group, by Courier tag or by id, and builds new tag entities without
 * saving them.
 */
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
	public class TagHelper
	{
		public static CmsTag GetTag(string tag, string group, ISession session)
		{
			var cmsTag = session.CreateCriteria<CmsTag>()
				.Add(Restrictions.Eq("Tag", tag))
				.Add(Restrictions.Eq("Group", group))
				.List<CmsTag>( ).FirstOrDefault();

			return cmsTag;
		}
		public static CmsTag GetTag(Tag tag, ISession session)
		{
			return GetTag(tag.Name, tag.Group, session);
		}


		public static CmsTag GetTag(int tagId, ISession session)
		{
			// Get returns null when no tag has this id.
			return session.Get<CmsTag>(tagId);
		}


		public static CmsTag Create(Tag tag, ISession session)
		{
			// The new tag is not attached to the session, so the caller must save it.
			return new CmsTag
			{
				Tag = tag.Name,
				Group = tag.Group
			};
			
		}
	}
}
