/*
 * Reads and writes Umbraco document rows through NHibernate for Courier deployments, building on a
 * generic content helper. Both public Create overloads get a content version from the base class,
 * then build a CmsDocument flagged Newest and pass it to Update. Update copies the name, dates,
 * publish state, template and domains from the deployed Document item. The Criteria lookups join
 * CmsDocument through ContentVersion, CmsContent and UmbracoNode, filter by document object type
 * and unique id, and order by content version id. Update saves or updates domain rows in the
 * caller's session but does not save the CmsDocument it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using T = Umbraco.Courier.ItemProviders.Entities;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    /// <summary>
    /// The NodeObjectType override below limits the Criteria queries in this class to document
    /// nodes; the LINQ queries do not use it.
    /// </summary>
    public class DocumentHelper : ContentHelperBase<Document>
    {
        /// <summary>
        /// Created once per instance from the same execution context and reused on every Update
        /// call, for template and domain lookups.
        /// </summary>
        readonly TemplateHelper _templateHelper;
        readonly DomainHelper _domainHelper;

        protected override Guid NodeObjectType { get { return UmbracoNodeObjectTypeIds.Document; } }

        protected override Guid ContentTypeNodeObjectType
        {
            get { return UmbracoNodeObjectTypeIds.DocumentType; }
        }        

        public DocumentHelper(ExecutionContext executionContext)
            : base(executionContext)
        {
            _templateHelper = new TemplateHelper(executionContext);
            _domainHelper = new DomainHelper(executionContext);          
        }

        /// <summary>
        /// Returns the newest version only when the full chain from version to content to node is
        /// loaded; if any link is missing the result is null, so callers can use UmbracoNode
        /// without further checks.
        /// </summary>
        public CmsDocument Get(Guid uniqueId, ISession session)
        {
            var document = GetNewestVersion(uniqueId, session);
            if (document != null && document.ContentVersion != null && document.ContentVersion.CmsContent != null && document.ContentVersion.CmsContent.UmbracoNode != null)
            {
                return document;
            }
            return null;
        }

        [Obsolete("This is not used and will be removed in future versions")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool HasBeenPublished(int documentId, ISession session)
        {
            // Relies on log rows whose header is exactly "Publish" for the node id, not on the
            // Published flag of any document row.
            var publishLogs = session.Query<UmbracoLog>().Where(umbracoLog => umbracoLog.NodeId == documentId && umbracoLog.LogHeader == "Publish");
            return publishLogs.Any();
        }

        [Obsolete("This is no longer used")]
        public List<CmsContentVersion> GetContentVersionsWithType(int contentTypeId, ISession session)
        {
            // Matches every content version of every item whose content type node id matches, not
            // just the newest ones.
            var contentVersions = session.Query<CmsContentVersion>().Where(cmsVersion => cmsVersion.CmsContent.CmsContentType.NodeId == contentTypeId);

            return contentVersions.ToList();
        }

        [Obsolete("This is no longer used, Use GetContentVersionsWithType instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public List<CmsContentVersion> GetDocumentVersionsWithType(int docTypeId, ISession session)
        {
            // Runs exactly the same query as GetContentVersionsWithType.
            var docVersions = session.Query<CmsContentVersion>().Where(cmsVersion => cmsVersion.CmsContent.CmsContentType.NodeId == docTypeId);

            return docVersions.ToList();
        }

        public CmsDocument Create(Document doc, CmsContent existingContent, ISession session)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (session == null)
                throw new ArgumentNullException("session");

            // The base class receives existingContent and returns the content version that the new
            // document row is built on.
            var cmsVersion = base.Create(doc, existingContent, session);

            return Create(doc, cmsVersion, session);
        }

        public CmsDocument Create(Document doc, ISession session)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (session == null)
                throw new ArgumentNullException("session");

            // Same path as the overload above, except the base class is given no existing content
            // to work from.
            var cmsVersion = base.Create(doc, session);

            return Create(doc, cmsVersion, session);
        }

        CmsDocument Create(Document doc, CmsContentVersion version, ISession session)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (version == null)
                throw new ArgumentNullException("version");
            if (session == null)
                throw new ArgumentNullException("session");

            //Ensure version date actually has a value
            if (version.VersionDate == default(DateTime))
                version.VersionDate = Sql.ValidDateTime(DateTime.Now);

            // UserId starts as the owner of the node and is replaced below only if doc.User
            // resolves to a user; a name that does not resolve keeps the node owner. Published is
            // true only when the item is published and not a draft, so Published=true with
            // Draft=true gives false.
            var cmsDocument = new CmsDocument()
                                  {
                                      Newest = true,
                                      UpdateDate = Sql.ValidDateTime(version.VersionDate),
                                      Text = doc.Name,
                                      Published = doc.Published && (!doc.Draft),
                                      VersionId = version.VersionId,
                                      ContentVersion = version,
                                      UserId = version.CmsContent.UmbracoNode.User.Id
                                  };

            var user = string.IsNullOrEmpty(doc.User) ? null : UserHelper.GetUser(doc.User, session);
            if (user != null)
            {
                cmsDocument.UserId = user.Id;
            }

            // Update sets Text and Published again and adds dates, template and domains, so every
            // creation path ends in the state Update produces.
            return Update(doc, cmsDocument, session);
        }

        public CmsDocument Update(Document doc, CmsDocument cmsDocument, ISession session)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (cmsDocument == null)
                throw new ArgumentNullException("cmsDocument");
            if (cmsDocument.ContentVersion == null)
                throw new ArgumentNullException("cmsDocument.ContentVersion");

            // The content is updated first because the orphan check and the domain sync below read
            // its UmbracoNode.
            cmsDocument.ContentVersion.CmsContent = base.Update(doc, cmsDocument.ContentVersion.CmsContent, session);

            //Ensure version date actually has a value
            if (cmsDocument.ContentVersion.VersionDate == default(DateTime))
                cmsDocument.ContentVersion.VersionDate = Sql.ValidDateTime(DateTime.Now);

            // UpdateDate always follows the version date, so a date set earlier by Create is
            // replaced here.
            cmsDocument.UpdateDate = cmsDocument.ContentVersion.VersionDate;

            // Dates at or before SqlDateTime.MinValue (1753-01-01) count as unset and leave the
            // stored value as it is; a DateTime.MinValue from the item therefore never clears an
            // existing expire or release date.
            if (doc.ExpireDate > SqlDateTime.MinValue.Value)
                cmsDocument.ExpireDate = Sql.ValidDateTime(doc.ExpireDate);

            if (doc.ReleaseDate > SqlDateTime.MinValue.Value)
                cmsDocument.ReleaseDate = Sql.ValidDateTime(doc.ReleaseDate);

            cmsDocument.Text = doc.Name;
            cmsDocument.Published = doc.Published && (!doc.Draft);

            // If the template name is empty, not found, or has no node, TemplateId keeps its
            // previous value.
            var template = string.IsNullOrEmpty(doc.Template) ? null : _templateHelper.Get(doc.Template, session);
            if (template != null && template.UmbracoNode != null)
                cmsDocument.TemplateId = template.UmbracoNode.Id;

            // A parent id of -1 means the node sits at the root even though the item names a
            // parent.
            if (cmsDocument.ContentVersion.CmsContent.UmbracoNode.ParentUmbracoNode.Id == -1 && doc.ParentUniqueId != Guid.Empty)
            {
                //This could be an orphaned node due to a content type removal
                //unpublish it and sort it last until the client is ready to publish it
                CourierLogHelper.Warn<DocumentHelper>(string.Format("An orphaned node was detected, node info: {0} level {1} path {2}, parent id: {3}",
                                                                     cmsDocument.ContentVersion.CmsContent.UmbracoNode.Id,
                                                                     cmsDocument.ContentVersion.CmsContent.UmbracoNode.Level,
                                                                     cmsDocument.ContentVersion.CmsContent.UmbracoNode.Path,
                                                                     doc.ParentUniqueId));
                // Only an item marked published is forced to unpublished with sort order 99; an
                // unpublished orphan is only logged.
                if (doc.Published)
                {
                    cmsDocument.Published = false;
                    cmsDocument.ContentVersion.CmsContent.UmbracoNode.SortOrder = 99;
                }
            }

            //Update Domains
            foreach (var domain in doc.Domains)
            {
                // The wildcard domain gets the node id appended, so "*" on node 1234 becomes
                // "*1234". This changes the item's own domain objects, and it happens before
                // matching so that the comparison uses the suffixed name.
                if (domain.Domain == "*")
                    domain.Domain += cmsDocument.NodeId;
            }
            // Stored domains are loaded once. Each deployed domain is either created or updated,
            // and stored domains missing from the item are never removed.
            var currentDomains = _domainHelper.GetCurrentDomains(cmsDocument.ContentVersion.CmsContent.UmbracoNode, session).ToList();
            foreach (var deployedDomain in doc.Domains)
            {
                // Matching is by exact, case-sensitive domain name.
                var existingDomain = currentDomains.FirstOrDefault(x => x.DomainName == deployedDomain.Domain);
                if (existingDomain == null)
                {
                    var domain = _domainHelper.Create(deployedDomain, cmsDocument.ContentVersion.CmsContent.UmbracoNode, session);
                    session.Save(domain);
                }
                else
                {
                    //Update the domain
                    var domain = _domainHelper.Update(existingDomain, deployedDomain, cmsDocument.ContentVersion.CmsContent.UmbracoNode, session);
                    session.Update(domain);
                }
            }

            return cmsDocument;
        }
  
        [Obsolete("This is no longer used")]
        public bool IsDocumentPublished(int id, ISession session)
        {
            // An id of 0 returns false without a query. Otherwise all matching rows are loaded and
            // counted in memory.
            if (id == 0)
                return false;

            int count = session
                    .CreateCriteria<CmsDocument>()
                    .Add(Restrictions.Eq("UmbracoNode.Id", id))
                    .Add(Restrictions.Eq("Published", true))
                    .List().Count;

            return count > 0;
        }

        [Obsolete("This is no longer used")]
        public Tuple<CmsDocument, CmsDocument> GetPublishedAndNewestVersion(Guid id, ISession session)
        {
            if (session == null) throw new ArgumentNullException("session");

            // An empty id returns a pair of nulls without querying.
            if (id == Guid.Empty)
                return new Tuple<CmsDocument, CmsDocument>(null, null);

            var cmsQuery = session
                  .CreateCriteria<CmsDocument>("cd")
                  .CreateCriteria("ContentVersion", "c", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                  .CreateCriteria("CmsContent", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                  .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                  .Add(Restrictions.Eq("un.NodeObjectType", NodeObjectType))
                  .Add(Restrictions.And(
                         Restrictions.Eq("un.UniqueId", id),
                          Restrictions.Or(Restrictions.Eq("cd.Newest", true), Restrictions.Eq("cd.Published", true))))
                  .AddOrder(Order.Desc("c.id"));

            // Rows flagged Newest or Published come back in descending version id order, so each
            // FirstOrDefault picks the highest-id row with that flag. Either result may be null,
            // and one row can fill both slots.
            IList<CmsDocument> cmsDocuments = cmsQuery.List<CmsDocument>();

            var publishedVersion = cmsDocuments.FirstOrDefault(x => x.Published);
            var newestVersion = cmsDocuments.FirstOrDefault(x => x.Newest);

            return new Tuple<CmsDocument, CmsDocument>(publishedVersion, newestVersion);
        }

        [Obsolete("This is no longer used, GetPublishedAndNewestVersion is used to retrieve the published and newest versions in one query")]
        public CmsDocument GetPublishedVersion(Guid id, ISession session)
        {
            if (session == null) throw new ArgumentNullException("session");

            // An empty id returns null without querying.
            if (id == Guid.Empty)
                return null;

            var cmsQuery = session
                .CreateCriteria<CmsDocument>("cd")
                .CreateCriteria("ContentVersion", "c", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .CreateCriteria("CmsContent", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .Add(Restrictions.Eq("un.NodeObjectType", NodeObjectType))
                .Add(Restrictions.Eq("un.UniqueId", id)).Add(Restrictions.Eq("cd.Published", true))
                .AddOrder(Order.Desc("c.id")).SetMaxResults(1);

            // Descending order with a limit of one means that if several rows are flagged
            // Published, the one with the highest content version id is returned.
            return cmsQuery.UniqueResult<CmsDocument>();
        }

        public CmsDocument GetNewestVersion(Guid id, ISession session)
        {
            if (session == null) throw new ArgumentNullException("session");

            // An empty id returns null without querying. The ordering and limit below pick the
            // highest content version id if more than one row is flagged Newest.
            if (id == Guid.Empty)
                return null;
            var cmsQuery = session
                .CreateCriteria<CmsDocument>("cd")
                .CreateCriteria("ContentVersion", "c", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .CreateCriteria("CmsContent", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .Add(Restrictions.Eq("un.NodeObjectType", NodeObjectType))
                .Add(Restrictions.Eq("un.UniqueId", id))
                .Add(Restrictions.Eq("cd.Newest", true))
                .AddOrder(Order.Desc("c.id")).SetMaxResults(1);
            return cmsQuery.UniqueResult<CmsDocument>();
        }

        [Obsolete("This is no longer used")]
        public CmsContentVersion GetLatestVersionEntry(int id, ISession session)
        {
            // An id of 0 returns null. The latest entry is chosen by VersionDate, not by version
            // id.
            if (id == 0)
                return null;
            return session.Query<CmsContentVersion>().Where(x => x.CmsContent.UmbracoNode.Id == id).OrderByDescending(x => x.VersionDate).FirstOrDefault();
        }

        public IEnumerable<CmsDocument> GetFlaggedDocumentVersions(Guid id, ISession session, out CmsDocument currentNewest, out CmsDocument currentPublished)
        {
            // Both out values are set on every path. An empty id gives an empty sequence and two
            // nulls without querying.
            if (id == Guid.Empty)
            {
                currentNewest = null;
                currentPublished = null;
                return Enumerable.Empty<CmsDocument>();
            }

            //Get the versions of the current document
            var cmsQuery = session
                .CreateCriteria<CmsDocument>("cd")
                .CreateCriteria("ContentVersion", "cv", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .CreateCriteria("CmsContent", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                .Add(Restrictions.Eq("un.NodeObjectType", NodeObjectType))
                .Add(Restrictions.And(
                         Restrictions.Eq("un.UniqueId", id),
                          Restrictions.Or(Restrictions.Eq("cd.Newest", true), Restrictions.Eq("cd.Published", true))))
                .AddOrder(Order.Desc("cv.Id"));
            // Same selection as GetPublishedAndNewestVersion, but the full list of flagged rows is
            // also returned to the caller.
            IList<CmsDocument> flaggedVersions = cmsQuery.List<CmsDocument>();
            currentPublished = flaggedVersions.FirstOrDefault(x => x.Published);
            currentNewest = flaggedVersions.FirstOrDefault(x => x.Newest);
            return flaggedVersions;
        }

        public CmsDocument GetDocumentVersion(Guid version, ISession session)
        {
            if (version == Guid.Empty) return null;

            // The document row is looked up directly by its version guid as primary key. An empty
            // guid returns null before the session is used.
            return session.Get<CmsDocument>(version);
        }

        public bool HasDraftContent(CmsDocument published, CmsDocument newest)
        {
            // A missing published version always yields false, whatever the newest version is.
            if (published == null && newest == null)
                return false;

            if (published == null)
                return false;
            
            // When published equals newest, the latest version is already live.
            if (published == newest)
                return false;

            // Draft content exists when the newest version was created after the published one;
            // for example, published version id 10 and newest 12 gives true.
            return newest.ContentVersion.Id > published.ContentVersion.Id;
        }
    }
}
