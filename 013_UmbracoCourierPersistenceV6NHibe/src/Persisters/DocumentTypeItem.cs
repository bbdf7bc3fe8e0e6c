using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// Document type persister that adds allowed and default templates on top of the shared content
    /// type composition handling.
    /// </summary>
    [ItemCrud(typeof(DocumentType), typeof(NHibernateProvider))]
    public class DocumentTypeItem : ContentTypeCompositionPersisterBase<DocumentType>
    {
        protected override Guid ItemProviderId
        {
            get
            {
                return ItemProviderIds.documentTypeItemProviderGuid;
            }
        }

        protected override Guid UmbracoNodeObjectType
        {
            get
            {
                return UmbracoNodeObjectTypeIds.DocumentType;
            }
        }


        protected override Guid ContainerTypeId
        {
            get
            {
                return UmbracoNodeObjectTypeIds.DocumentTypeContainer;
            }
        }

        protected override bool UseUniquePropertyTypeIds
        {
            get
            {
                return UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds;
            }
        }

        protected override ContentTypeHelperBase<DocumentType> ContentTypeCompositionHelper
        {
            get
            {
                return DocumentTypeHelper;
            }
        }

        /// <summary>
        /// Base persistence runs first so the content type row and its node exist before template
        /// links reference its node id.
        /// </summary>
        protected override DocumentType PerformPersistItem(DocumentType docType, CmsContentType contentTypeEntity, ISession session)
        {
            //do the base persistence
            docType = base.PerformPersistItem(docType, contentTypeEntity, session);

            // The snapshot is needed because the collection is modified below while existing rows
            // are still looked up.
            var existingAllowedTemplates = contentTypeEntity.CmsDocumentTypes.ToArray();//make a copy first, then we'll refer to the orig alotted templates in later ref checks
            var allownewTemplatesToAdd = new List<CmsTemplate>();
            // Allowed template aliases not found on this site are ignored, so they are neither
            // linked nor reported.
            foreach (var t in docType.AllowedTemplates)
            {
                //check if a current template by this alias exists in the DB
                var exists = TemplateHelper.Get(t, session);
                if (exists != null)
                {
                    allownewTemplatesToAdd.Add(exists);
                }
            }

            //First, delete any templates that exist currently but are not in the dto, we'll do this by looking up the templates via the aliases we have
            //we do this by working out which 'Templates' we have on the CmsContentType that aren't in the list of Templates from the DTO

            foreach (var allowedTemplate in existingAllowedTemplates)
            {
                // Links are matched by template node id, not alias; any link absent from the
                // incoming list is removed.
                if (!allownewTemplatesToAdd.Any(t => t.UmbracoNode.Id == allowedTemplate.TemplateNodeId))
                {
                    contentTypeEntity.CmsDocumentTypes.Remove(allowedTemplate);
                    // Removing from the collection alone would leave an orphan row, so the link is
                    // deleted explicitly.
                    session.Delete(allowedTemplate);//explicitly delete because we don't want orphans
                }
            }

            //Now insert or update the templates
            foreach (var addedTemplate in allownewTemplatesToAdd)
            {
                // Only one link can match DefaultTemplate by alias; if that alias is not allowed
                // or not found, no link is default.
                var isDefault = addedTemplate.Alias == docType.DefaultTemplate;
                var existing = existingAllowedTemplates.FirstOrDefault(x => x.TemplateNodeId == addedTemplate.UmbracoNode.Id);
                if (existing == null)
                {
                    //it doesn't exist so create
                    var newItem = new CmsDocumentType
                    {
                        IsDefault = isDefault,
                        TemplateNodeId = addedTemplate.UmbracoNode.Id,
                        NodeId = contentTypeEntity.UmbracoNode.Id
                    };
                    // Adding to the collection marks the content type as changed; the explicit
                    // Save is still required for the new row.
                    contentTypeEntity.CmsDocumentTypes.Add(newItem); //to force a save up the chain of any updates to the doctype
                    session.Save(newItem); //must explicitly save
                }
                else
                {
                    //already exists, just update it
                    existing.IsDefault = isDefault;
                    existing.TemplateNodeId = addedTemplate.UmbracoNode.Id;
                    existing.NodeId = contentTypeEntity.UmbracoNode.Id;
                    session.Update(existing);
                }
            }

            return docType;
        }

        protected override DocumentType PerformRetrieveItem(ItemIdentifier itemId, CmsContentType contentType, ISession session)
        {
            var docType = base.PerformRetrieveItem(itemId, contentType, session);

            //Add the allowed templates
            foreach (var result in contentType.CmsDocumentTypes)
            {
                // Assumes each linked template still exists; a missing one would fail on its
                // Alias.
                var template = TemplateHelper.Get(result.TemplateNodeId, session);
                if (result.IsDefault)
                {
                    docType.DefaultTemplate = template.Alias;
                }
                docType.AllowedTemplates.Add(template.Alias);
            }
            // Sorted by alias so output is stable across sites regardless of link order.
            docType.AllowedTemplates = docType.AllowedTemplates.OrderBy(x => x).ToList();
            return docType;
        }
    }
}
