/*
 * Builds a composition content type by letting the base persister fill the item and then adding
 * composition data from the same NHibernate session. Each parent relation is resolved to its
 * content type. All parent aliases go into MasterContentTypes. The one parent that is also the
 * node's tree parent becomes MasterContentType. Allowed child type ids are resolved to aliases.
 * Both alias lists are sorted alphabetically.
 */
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.ItemProviders;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    public abstract class ContentTypeCompositionPersisterBase<T> : ContentTypePersisterBase<T>
        where T : ContentTypeCompositionBase, new()
    {
        protected override bool HasHierarchy
        {
            get { return true; }
        }

        protected override T PerformRetrieveItem(ItemIdentifier itemId, CmsContentType contentType, global::NHibernate.ISession session)
        {
            var item = base.PerformRetrieveItem(itemId, contentType, session);

            // Each relation's ParentId costs one session lookup, and ToArray makes sure the sort
            // and the search below use the same resolved set.
            var parentRelations =
                    contentType.ParentRelations.Select(x => ContentTypeHelper.Get(x.ParentId, session)).ToArray();

            // The list is created only when there is a parent; with none, MasterContentTypes stays
            // as the base call left it.
            if (parentRelations.Any())
            {
                item.MasterContentTypes = new List<string>();
            }

            // Sorting makes the output independent of relation order, so parents "b" and "a" are
            // stored as "a", "b".
            foreach (var parent in parentRelations.OrderBy(x => x.Alias))
            {
                item.MasterContentTypes.Add(parent.Alias);
            }

            //get the master content type among the parents
            var masterContentTypeAlias =
                parentRelations.FirstOrDefault(
                    x => x.UmbracoNode.UniqueId == contentType.UmbracoNode.ParentUmbracoNode.UniqueId);

            if (masterContentTypeAlias != null)
            {
                item.MasterContentType = masterContentTypeAlias.Alias;
            }

            // set the allowed child types
            foreach (CmsContentTypeAllowedContentType allowedContentType in contentType.AllowedContentTypes)
            {
                CmsContentType allowedChildContentType = DocumentTypeHelper.Get(allowedContentType.AllowedId,
                                                                                session);
                // Allowed ids that no longer resolve to a content type are skipped rather than
                // failing the retrieval.
                if (allowedChildContentType != null)
                {
                    item.AllowedChildContentTypes.Add(allowedChildContentType.Alias);
                }
            }

            var allowedChildContentTypes = item.AllowedChildContentTypes;

            item.AllowedChildContentTypes = allowedChildContentTypes.OrderBy(x => x).ToList();

            return item;
        }
    }
}
