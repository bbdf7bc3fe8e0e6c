/*
 * Reads and writes media items on the NHibernate session. A media item is a node with content and
 * a content version, plus a cmsMedia row holding its file path when the host supports it. Lookups
 * go from a node id or unique id to the newest version. A file path is resolved through cmsMedia
 * first and through property values second. Create builds the rows through the base helper and
 * then runs UpdateVersion. Both creating and updating use UpdateVersion to copy fields, keep the
 * cmsMedia path in step and push orphaned nodes down the root's sort order.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    /// <summary>
    /// Media rows: node, content, one version (updated in place) and the cmsMedia path row. The
    /// file-name rule and the create/update steps come from the older persistence's media helper.
    /// </summary>
    public class MediaHelper : ContentHelperBase<Media>
    {
        public MediaHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }

        protected override Guid NodeObjectType { get { return UmbracoNodeObjectTypeIds.Media; } }

        protected override Guid ContentTypeNodeObjectType { get { return UmbracoNodeObjectTypeIds.MediaType; } }

        /// <summary>The newest version of the node, or null.</summary>
        public CmsContentVersion GetMediaVersion(int nodeId, ISession session)
        {
            // "Newest" means the version row with the highest id. When the node has no versions,
            // UniqueResult returns null.
            return session.CreateCriteria<CmsContentVersion>("cv")
                .CreateCriteria("CmsContent", "c", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .Add(Restrictions.Eq("c.UmbracoNode.Id", nodeId))
                .AddOrder(Order.Desc("cv.Id"))
                .SetMaxResults(1)
                .UniqueResult<CmsContentVersion>();
        }

        public CmsContentVersion GetMediaVersion(Guid uniqueId, ISession session)
        {
            var node = NodeHelper.GetNode(uniqueId, NodeObjectType, session);
            return node == null ? null : GetMediaVersion(node.Id, session);
        }

        /// <summary>
        /// By the cmsMedia path where the host has it; otherwise (or not found there) the first
        /// property value starting with the path wins.
        /// </summary>
        public CmsContentVersion GetMediaVersionFromFileName(string filePath, ISession session)
        {
            // The cmsMedia match is on the exact path and takes one row. A row without a version
            // falls through to the property search below.
            if (UmbracoCompatibilityHelper.HasCmsMediaOptimizations)
            {
                var media = session.CreateCriteria<CmsMedia>()
                    .Add(Restrictions.Eq("MediaPath", filePath))
                    .SetMaxResults(1)
                    .UniqueResult<CmsMedia>();
                if (media != null && media.ContentVersion != null)
                {
                    return media.ContentVersion;
                }
            }

            // This is a prefix match, so "/media/1001/a.jpg" also finds a stored value that
            // continues past that path. Only the first row found is used, and its node's newest
            // version is returned.
            var p = session.CreateCriteria<CmsPropertyData>()
                .Add(Restrictions.Like("DataNvarchar", filePath, MatchMode.Start))
                .SetMaxResults(1)
                .List<CmsPropertyData>().FirstOrDefault();
            if (p == null || p.UmbracoNode == null)
            {
                return null;
            }
            return GetMediaVersion(p.UmbracoNode.Id, session);
        }

        public CmsContentVersion Create(Media media, ISession session)
        {
            var version = base.Create(media, session);
            var node = version.CmsContent.UmbracoNode;
            if (UmbracoCompatibilityHelper.HasCmsMediaOptimizations)
            {
                // The new version gets its cmsMedia row here, tied to this version and node, so
                // UpdateVersion only has to set the path.
                version.CmsMedia = new CmsMedia { VersionId = version.VersionId, NodeId = node.Id, MediaPath = media.MediaPath };
            }
            return UpdateVersion(media, version, session);
        }

        public CmsContentVersion UpdateVersion(Media media, CmsContentVersion version, ISession session)
        {
            base.Update(media, version.CmsContent, session);

            if (UmbracoCompatibilityHelper.HasCmsMediaOptimizations)
            {
                if (version.CmsMedia == null)
                {
                    // An existing version may have no cmsMedia row yet, so one is made for it
                    // before the path is set.
                    version.CmsMedia = new CmsMedia { VersionId = version.VersionId, NodeId = version.CmsContent.UmbracoNode.Id };
                }
                version.CmsMedia.MediaPath = media.MediaPath;
            }

            // The item names a parent that is not here, so the node sits at the root: sort it last.
            var node = version.CmsContent.UmbracoNode;
            // Both conditions together mark an orphan. A media item meant for the root carries an
            // empty parent guid and keeps its sort order.
            if (node.ParentUmbracoNode.Id == -1 && media.ParentUniqueId != Guid.Empty)
            {
                CourierLogHelper.Warn<MediaHelper>(string.Format("An orphaned media node was detected: {0}", node.Id));
                node.SortOrder = 99;
            }
            return version;
        }

        public Guid GetMediaGuidByPath(string filePath)
        {
            var session = ((NHibernateProvider)ExecutionContext.DatabasePersistence).GetCurrentSession();
            var version = GetMediaVersionFromFileName(filePath, session);
            // Guid.Empty stands both for "no media at this path" and for "the node has no unique
            // id".
            return version == null ? Guid.Empty : version.CmsContent.UmbracoNode.UniqueId ?? Guid.Empty;
        }
    }
}
