/*
 * Writes and reads documents on the NHibernate session. PersistItem lets the base persister run
 * first, then fetches the document versions for the item's guid. With none, it creates the content
 * (when missing), a version and a document. Otherwise it either adds a new version on the existing
 * content or updates the newest version in place, as ShouldCreateNewVersion decides, and the
 * latest and published flags are set last. RetrieveItem builds the item from the newest version
 * and adds publish state, template, dates, domains, access entries and redirect urls.
 */
using System;
using System.Linq;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.ItemProviders.Entities;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// Writing and reading of documents (and blueprints through their own helper): node, content,
    /// one version per deployment unless a draft sits on top of the live version.
    /// </summary>
    public abstract partial class DocumentItem<T>
    {
        public override T PersistItem(T item)
        {
            item = base.PersistItem(item);
            var session = GetCurrentSession();

            CmsDocument newest, published;
            // The newest and published versions come back through out parameters. The returned
            // versions are passed to the flag step at the end.
            var flagged = DocumentHelper.GetFlaggedDocumentVersions(item.UniqueId, session, out newest, out published).ToArray();

            CmsDocument doc;
            if (newest == null)
            {
                var content = ContentHelper.Get(item.UniqueId, session);
                // Content can exist without a document version, and then only the version and
                // document are new. Otherwise the content row is saved as well, before the
                // version.
                doc = content == null ? DocumentHelper.Create(item, session) : DocumentHelper.Create(item, content, session);
                if (content == null) session.Save(doc.ContentVersion.CmsContent);
                session.Save(doc.ContentVersion);
                // CmsDocument's key is the version id, shared with its content version.
                session.Save(doc, doc.VersionId);
            }
            else if (ShouldCreateNewVersion(published, newest, item))
            {
                doc = DocumentHelper.Create(item, newest.ContentVersion.CmsContent, session);
                session.Save(doc.ContentVersion);
                session.Save(doc, doc.VersionId);
            }
            else
            {
                doc = DocumentHelper.Update(item, newest, session);
                session.Update(doc);
            }

            // Runs after every branch, so the flags reflect whichever version was just created or
            // updated.
            SetLatestAndPublishedVersion(doc, GetPublishedState(item, doc, published), flagged);
            session.Update(doc);
            return item;
        }

        public override T RetrieveItem(ItemIdentifier itemId)
        {
            Guid guid;
            // An id that is missing or is not a guid yields null, as does a guid with no document
            // version.
            if (itemId == null || !Guid.TryParse(itemId.Id, out guid)) return null;

            var session = GetCurrentSession();
            CmsDocument newest, published;
            DocumentHelper.GetFlaggedDocumentVersions(guid, session, out newest, out published);
            if (newest == null) return null;

            var node = newest.ContentVersion.CmsContent.UmbracoNode;
            var item = CreateAndMapProperties(ExecutionContext.CreateId(guid.ToString(), ContentItemProviderId), node, session);
            item.ContentTypeAlias = newest.ContentVersion.CmsContent.CmsContentType.Alias;
            if (newest.TemplateId.HasValue)
            {
                var template = TemplateHelper.Get(newest.TemplateId.Value, session);
                if (template != null) item.Template = template.Alias;
            }
            // Published means a published version exists, and PublishDate is that version's update
            // date. Absent dates become DateTime.MinValue through default.
            item.Published = published != null;
            item.Draft = DocumentHelper.HasDraftContent(published, newest);
            item.ExpireDate = newest.ExpireDate ?? default(DateTime);
            item.ReleaseDate = newest.ReleaseDate ?? default(DateTime);
            item.UpdateDate = newest.UpdateDate;
            item.PublishDate = published == null ? default(DateTime) : published.UpdateDate;

            item.Domains = DomainHelper.GetCurrentDomains(node, session)
                .Select(d =>
                {
                    // A domain without a default language gets a null culture. For node 1062, a
                    // stored "*1062" is returned as "*".
                    var language = d.DomainDefaultLanguage.HasValue ? session.Get<UmbracoLanguage>((short)d.DomainDefaultLanguage.Value) : null;
                    // "*{nodeId}" is how a "*" domain is stored for this node
                    var name = d.DomainName == "*" + node.Id ? "*" : d.DomainName;
                    return new DocumentDomain { Domain = name, Culture = language == null ? null : language.LanguageIsocode };
                })
                .OrderBy(x => x.Domain).ToList();
            // Domains and access ids are sorted, so the same data reads back in the same order.
            item.AccessEntryIds = AccessHelper.GetDependencyIdsFromDatabase(node, session).OrderBy(x => x).ToList();
            if (UmbracoCompatibilityHelper.UsesRedirectUrls)
            {
                // Redirect urls are read only where the host has them. Elsewhere the list stays as
                // the item was constructed.
                item.RedirectUrlIds = RedirectUrlHelper.GetRedirectUrlIdsForContent(guid, session).ToList();
            }
            return item;
        }

        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }
    }
}
