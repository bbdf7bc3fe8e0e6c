namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Helpers;
    using EntityClasses;
    using ItemProviders;
    using global::NHibernate;
    using global::NHibernate.Criterion;
    using global::NHibernate.Linq;

    /// <summary>
    /// The document helper.
    /// </summary>
    public class DocumentHelper
    {
        /// <summary>
        /// Gets the specified unique id.
        /// </summary>
        /// <param name="uniqueId">The unique id.</param>
        /// <param name="session">The session.</param>
        /// <returns>a document</returns>
        public static CmsDocument Get(Guid uniqueId, ISession session)
        {
            // A document is resolved in three steps: the node from its unique id, then the node's
            // newest content version, then the CmsDocument row with that VersionId.
            var node = CmsNodeHelper.GetNode(uniqueId, session);
            if (node == null)
            {
                return null;
            }

            var docVersion = GetLatestVersion(node.Id, session);
            // An empty VersionId would not identify a document row, so it is treated the same as
            // having no version at all.
            if (docVersion == null || docVersion.VersionId == Guid.Empty)
            {
                return null;
            }

            var cmsDocument = GetDocumentVersion(docVersion.VersionId, session);
            return cmsDocument;
        }

        /// <summary>
        /// Get documents with the specified doctype Id
        /// </summary>
        /// <param name="docTypeId">The doc type id.</param>
        /// <param name="session">The session.</param>
        /// <returns>A list of documents with the doc type</returns>
        public static List<CmsDocument> GetDocumentsWithType(int docTypeId, ISession session)
        {
            var cmsDocs =
                session.CreateCriteria<CmsContent>().Add(Restrictions.Eq("CmsContentTypeId", docTypeId)).List
                    <CmsContent>();
            var list = new List<CmsDocument>();
            foreach (var cmsDoc in cmsDocs)
            {
                // Content rows with no version are skipped, so the list may be shorter than the
                // number of content rows of this type.
                var latestVersion = GetLatestVersion(cmsDoc.UmbracoNode.Id, session);
                if (latestVersion != null)
                {
                    var document = GetDocumentVersion(latestVersion.VersionId, session);
                    // GetDocumentVersion can return null when no document row has this VersionId,
                    // and that null is still added to the list.
                    list.Add(document);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the documents with type.
        /// </summary>
        /// <param name="docTypeId">The doc type id.</param>
        /// <param name="session">The session.</param>
        /// <returns>a list of cms content</returns>
        public static List<CmsContentVersion> GetDocumentVersionsWithType(int docTypeId, ISession session)
        {
            var results = from cmsVersion in session.Query<CmsContentVersion>()
                          where cmsVersion.CmsContent.CmsContentTypeId == docTypeId
                          select cmsVersion;

            return results.ToList();
        }

        /// <summary>
        /// Creates the specified doc.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="session">The session.</param>
        /// <returns>a cms document</returns>
        public static CmsDocument Create(Document doc, ISession session)
        {
            var cmsDoc = new CmsDocument();

            // Newest is also set again further down; both assignments set it to true.
            cmsDoc.Newest = true;

            var umbracoNode = CmsNodeHelper.Create(doc.Name, doc.UniqueId, NodeObjectTypes.Document, session);
            // Parent and user are resolved before the entities are saved; if no user matches, the
            // node keeps whatever User CmsNodeHelper.Create gave it.
            CmsNodeHelper.TryUpdateParentNode(umbracoNode, doc.ParentUniqueId, session);

            var user = UserHelper.GetUser(doc.User, session);

            if (user != null)
            {
                umbracoNode.User = user;
            }

            cmsDoc.UmbracoNode = umbracoNode;
            cmsDoc.Newest = true;
            cmsDoc.UpdateDate = Sql.ValidDateTime(doc.UpdateDate);
            cmsDoc.UmbracoNode.CreateDate = Sql.ValidDateTime(doc.CreateDate);

            cmsDoc.Text = doc.Name;

            var cmsContent = new CmsContent();
            cmsContent.UmbracoNode = umbracoNode;
            var contentTypes = GetContentType(doc.DocumentTypeAlias, session);
            foreach (var contentType in contentTypes)
            {
                // The same alias can match several content types, so only one whose node is of the
                // DocumentType object type is accepted. If none matches, CmsContentTypeId keeps
                // its default value.
                if (contentType.UmbracoNode.NodeObjectType != null && contentType.UmbracoNode.NodeObjectType.Value == NodeObjectTypes.DocumentType)
                {
                    cmsContent.CmsContentTypeId = contentType.UmbracoNode.Id;
                    break;
                }
            }

            // The content row is saved first, and the document and version rows then share one new
            // VersionId, so that GetLatestVersion and GetDocumentVersion can later join them back
            // together.
            session.Save(cmsContent);

            cmsDoc.VersionId = Guid.NewGuid();
            session.Save(cmsDoc);
            
            var contentVersion = new CmsContentVersion();
            contentVersion.CmsContent = cmsContent;
            contentVersion.VersionDate = Sql.ValidDateTime(doc.PublishDate);
            contentVersion.VersionId = cmsDoc.VersionId;
            
            session.Save(contentVersion);

            // The remaining fields (dates, template, publish state, sort order) are set by Update,
            // so Create and Update stay in step.
            return Update(doc, cmsDoc, session);
        }

        /// <summary>
        /// Updates the specified doc.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="current">The current cms doc.</param>
        /// <param name="session">The session.</param>
        /// <returns>the updated document</returns>
        public static CmsDocument Update(Document doc, CmsDocument current, ISession session)
        {
            // Requires UmbracoNode.User to be set; a null user throws here.
            current.DocumentUser = current.UmbracoNode.User.Id;
            // Expire and release dates at or below the SQL Server minimum are treated as unset, so
            // any value already stored is kept.
            if (doc.ExpireDate > (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue)
            {
                current.ExpireDate = Sql.ValidDateTime(doc.ExpireDate);
            }

            if (doc.ReleaseDate > (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue)
            {
                current.ReleaseDate = Sql.ValidDateTime(doc.ReleaseDate);
            }

            current.UpdateDate = Sql.ValidDateTime(doc.UpdateDate);
            current.UmbracoNode.CreateDate = Sql.ValidDateTime(doc.CreateDate);
            current.UmbracoNode.Text = doc.Name;
            current.Text = doc.Name;
            current.Published = doc.Published;

            // Runs only when the document is published, and stamps PublishDate onto the node's
            // highest-Id content version.
            UpdatePublishDate(current.UmbracoNode.Id, doc, session);
            
            var template = TemplateHelper.Get(doc.Template, session);

            // An unknown template leaves the current TemplateId unchanged.
            if (template != null && template.UmbracoNode != null)
            {
                current.TemplateId = template.UmbracoNode.Id;
            }

            current.UmbracoNode.SortOrder = doc.SortOrder;
            CmsNodeHelper.TryUpdateParentNode(current.UmbracoNode, doc.ParentUniqueId, session);

            // If the parent resolved to the root (-1) but the source document had a real parent,
            // the parent was likely not found. The document is then left unpublished, with sort
            // order 99, rather than published at the root.
            if (current.UmbracoNode.ParentUmbracoNode.Id == -1 && doc.ParentId != -1 && doc.Published)
            {
                current.Published = false;
                current.UmbracoNode.SortOrder = 99;
            }
            
            return current;
        }

        /// <summary>
        /// Gets the content type.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="session">The session.</param>
        /// <returns>a cms content</returns>
        public static CmsContentType GetContentType(int id, ISession session)
        {
            // Returns null when there is no content row for the node; a content row whose type id
            // matches no content type also gives null.
            var cmsContentResult =
                session.CreateCriteria<CmsContent>().Add(Restrictions.Eq("UmbracoNode.Id", id)).List<CmsContent>();
            var cmsContent = cmsContentResult.FirstOrDefault();
            if (cmsContent == null)
            {
                return null;
            }

            var cmsContentType =
                session.CreateCriteria<CmsContentType>().Add(Restrictions.Eq("UmbracoNode.Id", cmsContent.CmsContentTypeId)).List
                    <CmsContentType>().FirstOrDefault();
            return cmsContentType;
        }

        /// <summary>
        /// Determines whether [is document published] [the specified id].
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="session">The session.</param>
        /// <returns>
        ///   <c>true</c> if [is document published] [the specified id]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDocumentPublished(int id, ISession session)
        {
            var publishedDocRetrieval = session.CreateCriteria<CmsDocument>().Add(Restrictions.Eq("UmbracoNode.Id", id)).
                Add(Restrictions.Eq("Published", true));
            // Loads every matching row just to count them; any published row for the node counts
            // as published.
            var countCheck = publishedDocRetrieval.List();
            return countCheck.Count > 0;
        }

        /// <summary>
        /// Gets the content type with the specified alias.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <param name="session">The session.</param>
        /// <returns>a content type</returns>
        public static List<CmsContentType> GetContentType(string alias, ISession session)
        {
            var cmsContentTypes = session.CreateCriteria<CmsContentType>().Add(Restrictions.Eq("Alias", alias)).List
                    <CmsContentType>();
            return cmsContentTypes.ToList();
        }

        /// <summary>
        /// Gets the latest version.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="session">The session.</param>
        /// <returns>a cms content version</returns>
        public static CmsContentVersion GetLatestVersion(int id, ISession session)
        {
            // The highest Id is taken to be the newest version; VersionDate is not used for the
            // ordering.
            var versionCheck = (from x in session.Query<CmsContentVersion>()
                                where x.CmsContent.UmbracoNode.Id == id
                                orderby x.Id descending
                                select x).FirstOrDefault();

            return versionCheck;
        }

        /// <summary>
        /// Gets the document version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="session">The session.</param>
        /// <returns>a cms document</returns>
        public static CmsDocument GetDocumentVersion(Guid version, ISession session)
        {
            // UniqueResult throws when more than one document row shares a VersionId, and returns
            // null when none does.
            var docVersion = session.CreateCriteria<CmsDocument>().Add(Restrictions.Eq("VersionId", version)).
                UniqueResult<CmsDocument>();
            return docVersion;
        }

        /// <summary>
        /// Updates the publish date.
        /// </summary>
        /// <param name="currentNodeId">The current node id.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="session">The session.</param>
        public static void UpdatePublishDate(int currentNodeId, Document doc, ISession session)
        {
            // Unpublished documents leave the version date unchanged.
            if (doc.Published)
            {
                var cv = GetLatestVersion(currentNodeId, session);
                if (cv != null)
                {
                    cv.VersionDate = Sql.ValidDateTime(doc.PublishDate);
                    session.Update(cv);
                }
            }
        }
    }
}
