/*
 * Stores and looks up media-type records in the same CmsContentType table that document types use,
 * telling them apart by the node's object type, MediaType. Create saves a new node with a fresh
 * Guid, and Update copies alias, thumbnail, icon and description. Update then turns a master media
 * type alias into that master's node id, or 0 when the alias is empty or unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class MediatypeHelper
    {
        public static CmsContentType Create(MediaType doctype, ISession session)
        {
            CmsContentType d = new CmsContentType();
            UmbracoNode dNode = CmsNodeHelper.Create(doctype.Name, Guid.NewGuid(), NodeObjectTypes.MediaType, session);

            // Saved before it is attached, while the content type record itself is returned
            // unsaved.
            session.Save(dNode);
            d.UmbracoNode = dNode;
            return Update(doctype, d, session);
        }

        public static CmsContentType Update(MediaType docType, CmsContentType ct, ISession session)
        {
            ct.Alias = docType.Alias;
            // safe stores "" for null or empty values, so these columns never receive null.
            ct.Thumbnail = safe( docType.Thumbnail );
            ct.Icon = safe( docType.Icon );
            ct.Description = safe( docType.Description );

			// Master Media Types
			ct.MasterContentType = 0;

			if (!string.IsNullOrEmpty(docType.MasterMediaType))
			{
				CmsContentType m = Get(docType.MasterMediaType, session);

				if (m != null)
				{
					// This stores the master's node id, as the document type helper does.
					ct.MasterContentType = m.UmbracoNode.Id;
				}
			}

            return ct;
        }

        public static CmsContentType Get(string alias, ISession session)
        {
            // Document types can share an alias, so only a row whose node is a media type is
            // returned, else null.
            IList<CmsContentType> virtualDocTypes = session.CreateCriteria<CmsContentType>().Add(Restrictions.Eq("Alias", alias)).List<CmsContentType>();
            foreach (CmsContentType dt in virtualDocTypes)
            {
                if (dt.UmbracoNode.NodeObjectType.Value == NodeObjectTypes.MediaType)
                {
                    return dt;
                }
            }
            return null;
        }

        public static CmsContentType Get(int id, ISession session)
        {
            // UniqueResult gives null when no row has this node id and throws if several do; the
            // object type is not checked.
            return session.CreateCriteria<CmsContentType>().Add(Restrictions.Eq("UmbracoNode.Id", id)).UniqueResult<CmsContentType>();
        }

        public static List<CmsContentType> GetAllMediaTypes(ISession session)
        {
			// Unlike the document type list, this one includes every media type, with or without a
			// master.
			List<CmsContentType> types = session.Query<CmsContentType>().Where(x => x.UmbracoNode.NodeObjectType.Value == NodeObjectTypes.MediaType).ToList();
            return types;
        }

        private static string safe(string s)
        {
            return string.IsNullOrEmpty(s) ? "" : s;
        }

    }
}
