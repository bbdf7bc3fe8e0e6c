/*
 * Maps Courier Media items onto CmsContent rows and their UmbracoNode records, and finds existing
 * media by unique id or by a stored file path. Create saves the node, the content row and a first
 * version row in that order, then finishes the node's text, sort order and parent through Update.
 * GetFromFileName resolves a property value to its owning node and then hands off to Get, which
 * turns a node Guid into the CmsContent row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class MediaHelper
    {
        public static CmsContent GetFromFileName(string filePath, ISession session)
        {
            // MatchMode.Start matches any DataNvarchar value that begins with filePath, and only
            // the first hit is used.
            CmsPropertyData p = session.CreateCriteria<CmsPropertyData>().Add(Restrictions.Like("DataNvarchar",  filePath, MatchMode.Start)).List<CmsPropertyData>().FirstOrDefault();
            if (p == null)
            {
                return null;
            }
            // Lookup goes back through the node's unique id so that Get's null handling also
            // covers a node with no content row.
            return Get(p.UmbracoNode.UniqueId.Value, session);
        }

        public static CmsContent Get(Guid uniqueId, ISession session)
        {
            UmbracoNode item = CmsNodeHelper.GetNode(uniqueId, session);

            if (item == null)
            {
                return null;
            }

            // Returns the first content row for the node, or null if the node exists without one.
            CmsContent media = session.CreateCriteria<CmsContent>().Add(Restrictions.Eq("UmbracoNode.Id", item.Id)).List<CmsContent>().FirstOrDefault();
            return media;
        }

        public static CmsContent Create(Media media, ISession session)
        {
            // Unlike document and media types, the node keeps the incoming item's unique id, so
            // the same media can be found again by Guid.
            UmbracoNode mNode = CmsNodeHelper.Create(media.Name, media.UniqueId, NodeObjectTypes.Media, session);
            //set the date, can't be just the date we need the full date with time
            mNode.CreateDate = media.CreateDate;
            mNode = CmsNodeHelper.TryUpdateParentNode(mNode, media.ParentUniqueId, session);
                session.SaveOrUpdate(mNode);

            CmsContent m = new CmsContent();
            m.UmbracoNode = mNode;
            UmbracoUser cmsUser = UserHelper.GetUser(media.User, session);
            if (cmsUser != null)
            {
                mNode.User = cmsUser;
            }

            // The alias can match content types of several object types, so the loop takes the
            // first media type and stops; with no match, CmsContentTypeId keeps its default value.
            List<CmsContentType> contentTypes = DocumentHelper.GetContentType(media.MediaTypeAlias, session);
            foreach(CmsContentType ct in contentTypes)
            {
                if (ct.UmbracoNode.NodeObjectType == NodeObjectTypes.MediaType)
                {
                    m.CmsContentTypeId = ct.UmbracoNode.Id;
                    break;
                }
            }

            // The content row is saved before the version row, which references it through
            // CmsContent.
            session.Save(m);
            //create the content version table for this item
                CmsContentVersion ver = new CmsContentVersion();
                ver.CmsContent = m;
                ver.VersionDate = Sql.ValidDateTime(media.CreateDate);
                // Each created media item gets one version with a new random VersionId.
                ver.VersionId = Guid.NewGuid();
                session.Save(ver);

            return Update(media, m, session);
        }

        public static CmsContent Update(Media media, CmsContent current, ISession session)
        {
            current.UmbracoNode.Text = media.Name;
            current.UmbracoNode.SortOrder = media.SortOrder;
            current.UmbracoNode = CmsNodeHelper.TryUpdateParentNode(current.UmbracoNode, media.ParentUniqueId, session);
            // When the node ends up under parent -1 although the media names another parent id,
            // e.g. 1200, the sort order is set to 99 instead of media.SortOrder.
            if (current.UmbracoNode.ParentUmbracoNode.Id == -1 && media.ParentId != -1)
            {
                current.UmbracoNode.SortOrder = 99;
            }

            return current;
        }
    }
}
