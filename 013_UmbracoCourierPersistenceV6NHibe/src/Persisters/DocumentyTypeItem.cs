/*
 * Reads and writes document types between Courier's DocumentType model and the Umbraco database
 * through an NHibernate session. AvailableItems lists types for browsing, RetrieveItem builds a
 * DocumentType from the content type row and its tabs, properties, template links, parent types
 * and allowed children, and PersistItem writes that same shape back. PersistItem first creates or
 * updates the content type row, then reconciles each related set in turn: existing rows are
 * compared with the incoming list, extras are deleted and missing ones inserted. Tabs are written
 * before properties because properties are attached to the tab groups saved in that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// The document y type item.
    /// </summary>
    [ItemCrud(typeof(DocumentType), typeof(NHibernateProvider))]
    public class DocumentyTypeItem : NHibernateItemCrud<DocumentType>
    {
        /// <summary>
        /// Fetches the content types for itemId through ContentTypeHelper.All and orders them by
        /// node text. For each one it calls All again with the item's own identifier to set
        /// HasChildren, so there is one extra lookup per listed type.
        /// </summary>
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();

            var items = ContentTypeHelper.All(itemId, session).ToList();

            var returnItems = new List<SystemItem>();

            foreach (var docType in items.OrderBy(x => x.UmbracoNode.Text))
            {
                var item = new SystemItem
                {
                    ItemId = new ItemIdentifier(docType.Alias, ItemProviderIds.documentTypeItemProviderGuid),
                    Name = docType.UmbracoNode.Text,
                    Description = docType.Description,
                    Icon = "settingDataType.gif"
                };
                item.HasChildren = ContentTypeHelper.All(item.ItemId, session).Any();
                returnItems.Add(item);
            }

            return returnItems;
        }

        /// <summary>
        /// Looks up the content type by the item's Id and creates it or updates it in place. The
        /// same DocumentType instance is returned, with Status set to MissingRefs when an allowed
        /// child type cannot be resolved.
        /// </summary>
        public override DocumentType PersistItem(DocumentType item)
        {
            var session = GetCurrentSession();

            var docTypeObject = item;

            CmsContentType ct = DocumentTypeHelper.Get(item.ItemId.Id, session);

            if (ct == null)
            {
                ct = DocumentTypeHelper.Create(docTypeObject, session);
                session.Save(ct);
            }
            else
            {
                ct = DocumentTypeHelper.Update(docTypeObject, ct, session);
                session.Update(ct);
            }

            // Reconciliation pattern used for allowed children, parents and templates: collect the
            // node ids the incoming item refers to, remove each id that already has a row, delete
            // rows whose id is not listed, and insert the ids left over. Example: incoming {5,7},
            // existing rows {5,9} gives 5 kept, 9 deleted, 7 inserted.
            var existingAllowedContentTypes = ContentTypeHelper.AllowedContentTypes(ct, session);

            var transferedDocTypes = new List<int>();
            var docRefs = new List<CmsContentType>();
            foreach (var handle in docTypeObject.AllowedChildDocumentTypes)
            {
                var dtr = DocumentTypeHelper.Get(handle, session);
                // An unresolved child handle marks the item MissingRefs, but the loop continues
                // and the resolved handles are still linked.
                if (dtr != null)
                {
                    docRefs.Add(dtr);
                    transferedDocTypes.Add(dtr.UmbracoNode.Id);
                }
                else
                    docTypeObject.Status = ItemStatus.MissingRefs;
            }

            foreach (var existing in existingAllowedContentTypes)
            {
                if (transferedDocTypes.Contains(existing.AllowedId))
                    transferedDocTypes.Remove(existing.AllowedId);
                else
                    session.Delete(existing);
            }

            // Only ids still in transferedDocTypes after the loop above have no existing row, so
            // only these get new link rows.
            foreach (var docType in docRefs.Where(x => transferedDocTypes.Contains(x.UmbracoNode.Id)))
            {
                var ctReference = new CmsContentTypeAllowedContentType
                {
                    Id = ct.UmbracoNode.Id,
                    AllowedId = docType.UmbracoNode.Id
                };

                session.SaveOrUpdate(ctReference);    //Use SaveOrUpdate so we can do both inserts and updates in one step.
            }

            // Same reconciliation for parent relations. Here handles are resolved with
            // ContentTypeHelper.Get, and unresolved ones are skipped without changing Status.
            var existingParentDocumentTypes = ContentTypeHelper.ParentRelations(ct, session);

            var transferedParents = new List<int>();
            var parentDocRefs = new List<CmsContentType>();
            foreach (var handle in docTypeObject.MasterDocumentTypes)
            {
                var parentDocType = ContentTypeHelper.Get(handle, session);
                if (parentDocType != null)
                {
                    parentDocRefs.Add(parentDocType);
                    transferedParents.Add(parentDocType.UmbracoNode.Id);
                }
            }

            foreach (var existing in existingParentDocumentTypes)
            {
                if (transferedParents.Contains(existing.Parent.Id))
                    transferedParents.Remove(existing.Parent.Id);
                else
                    session.Delete(existing);
            }

            foreach (var parentDocType in parentDocRefs.Where(x => transferedParents.Contains(x.UmbracoNode.Id)))
            {
                var newRelation = new CmsContentType2ContentType
                {
                    Child = ct.UmbracoNode,
                    Parent = parentDocType.UmbracoNode
                };

                session.SaveOrUpdate(newRelation);

                // The hierarchy cache is cleared once per inserted relation. If relations are only
                // deleted, it is not cleared here.
                ContentTypeHelper.ClearContentTypeIdToCtHierarchyIdsCache();
            }

            // Template links go through the same reconciliation. Links that are kept also get
            // their IsDefault flag recomputed.
            var existingAssocTemplates = DocumentTypeHelper.GetAssociatedTemplatesForContentType(ct.UmbracoNode, session);

            var transferedTemplates = new List<int>();
            var docTemplateRefs = new List<CmsTemplate>();
            foreach (var handle in docTypeObject.AllowedTemplates)
            {
                var docTemplateRef = TemplateHelper.Get(handle, session);
                if (docTemplateRef != null)
                {
                    docTemplateRefs.Add(docTemplateRef);
                    transferedTemplates.Add(docTemplateRef.UmbracoNode.Id);
                }
            }

            foreach (var existing in existingAssocTemplates)
            {
                if (transferedTemplates.Contains(existing.TemplateNodeId))
                {
                    transferedTemplates.Remove(existing.TemplateNodeId);
                    // A kept link is default only when its template's alias equals
                    // DefaultTemplate. Example: DefaultTemplate "Home" with links to "Home" and
                    // "Page" gives true and false. A row is updated only when its flag changes.
                    var existingIsDefault = docTemplateRefs.Any(x => x.UmbracoNode.Id == existing.TemplateNodeId && x.Alias == docTypeObject.DefaultTemplate);
                    if (existing.IsDefault != existingIsDefault)
                    {
                        existing.IsDefault = existingIsDefault;
                        session.Update(existing);
                    }
                }
                else
                    session.Delete(existing);
            }

            foreach (var docTemplateRef in docTemplateRefs.Where(x => transferedTemplates.Contains(x.UmbracoNode.Id)))
            {
                // The default flag is set here on newly added template links. For links that
                // already exist, IsDefault is updated in the loop above.
                var isDefault = docTemplateRef.Alias == docTypeObject.DefaultTemplate;

                var newItem = new CmsDocumentType { IsDefault = isDefault, TemplateNodeId = docTemplateRef.UmbracoNode.Id, UmbracoNode = ct.UmbracoNode };

                session.SaveOrUpdate(newItem);
            }

            // Property types are read before the tab step. The same list is used later both to
            // match incoming properties and to pick which ones to delete.
            var existingPropertyTypes = ContentTypeHelper.GetPropertyTypes(ct, session);
            var existingPropertyTypeGroups = ContentTypeHelper.GetPropertyTypeGroups(ct, session);

            foreach (var t in docTypeObject.Tabs)
            {
                // Tabs are matched to existing groups by trimmed caption, case-sensitively, so
                // surrounding whitespace does not produce a duplicate group.
                var captionMatch = existingPropertyTypeGroups.FirstOrDefault(x => x.Text.Trim() == t.Text.Trim());

                if (captionMatch == null)
                {
                    CmsPropertyTypeGroup ptg = new CmsPropertyTypeGroup();
                    ptg.Text = t.Text;
                    ptg.Sortorder = t.SortOrder;
                    ptg.ContenttypeNodeId = ct.UmbracoNode.Id;
                    ptg.ParentGroupId = null;

                    // A tab whose ContentTypeAlias names another type is inherited. It is linked
                    // through ParentGroupId to that type's group with the same caption. If no such
                    // group exists, ParentGroupId stays null.
                    if (t.ContentTypeAlias != docTypeObject.Alias)
                    {
                        var parentGroup = ContentTypeHelper.GetPropertyGroupWithCaption(t.Text, t.ContentTypeAlias, UmbracoNodeObjectTypeIds.DocumentType, session);
                        if (parentGroup != null)
                            ptg.ParentGroupId = parentGroup.Id;
                    }

                    session.Save(ptg);
                }
                else
                {
                    captionMatch.Text = t.Text;
                    captionMatch.Sortorder = t.SortOrder;
                    captionMatch.ContenttypeNodeId = ct.UmbracoNode.Id;
                    // ParentGroupId is reset before being recalculated, so a tab that no longer
                    // resolves to an inherited group loses its old link.
                    captionMatch.ParentGroupId = null;

                    if (t.ContentTypeAlias != docTypeObject.Alias)
                    {
                        var parentGroup = ContentTypeHelper.GetPropertyGroupWithCaption(t.Text, t.ContentTypeAlias, UmbracoNodeObjectTypeIds.DocumentType, session);
                        if (parentGroup != null)
                            captionMatch.ParentGroupId = parentGroup.Id;
                    }

                    session.Update(captionMatch);
                }

            }

            // The cache is cleared and the groups are re-read so that groups saved in the loop
            // above can be found when properties are assigned to tabs.
            ContentTypeHelper.ClearIdToPropertyTypeGroupIdsCache();

            existingPropertyTypeGroups = ContentTypeHelper.GetPropertyTypeGroups(ct, session);

            foreach (var prop in docTypeObject.Properties)
            {
                // An existing property type is matched by UniqueId when the Umbraco version
                // supports it, and by alias otherwise.
                var existing = !UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds ? existingPropertyTypes.FirstOrDefault(x => x.Alias == prop.Alias) : existingPropertyTypes.FirstOrDefault(x => x.UniqueId == prop.UniqueId);

                // A property whose data type cannot be resolved is skipped entirely. It is neither
                // created nor updated, and Status is not changed.
                var dataTypeMatch = DataTypeHelper.Get(prop.DataTypeDefinitionId, session);

                if (dataTypeMatch != null)
                {
                    bool isNewProp = false;
                    // A match with a negative Id is treated like no match, and a new row is
                    // created.
                    if (existing == null || existing.Id < 0)
                    {
                        // UniqueId is copied only when supported and non-empty. Otherwise the new
                        // row gets no UniqueId here.
                        existing = (UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds && prop.UniqueId != Guid.Empty) ?
                              new CmsPropertyType { Alias = prop.Alias, ContentTypeId = ct.UmbracoNode.Id, UniqueId = prop.UniqueId } :
                              new CmsPropertyType { Alias = prop.Alias, ContentTypeId = ct.UmbracoNode.Id };
                        isNewProp = true;
                    }

                    existing.Alias = prop.Alias;
                    existing.DataTypeId = dataTypeMatch.UmbracoNode.Id;
                    existing.Name = prop.Name;
                    existing.SortOrder = prop.SortOrder;
                    existing.ValidationRegExp = prop.Validation;
                    existing.Mandatory = prop.Mandatory;
                    existing.Description = prop.Description;

                    if (!string.IsNullOrEmpty(prop.TabCaption))
                    {
                        // The tab is resolved in steps. First this type's groups are searched by
                        // trimmed caption. Failing that, the incoming tab of that caption is
                        // found, then its owning document type, then that type's group with the
                        // caption. If every step fails, an updated property keeps its previous
                        // group.
                        var tabMatch = existingPropertyTypeGroups.FirstOrDefault(x => x.Text.Trim() == prop.TabCaption.Trim());

                        if (tabMatch != null)
                        {
                            existing.CmsPropertyTypeGroup = tabMatch;
                        }
                        else
                        {
                            var tab = docTypeObject.Tabs.FirstOrDefault(x => x.Text.Trim() == prop.TabCaption.Trim());
                            if (tab != null)
                            {
                                var docType = DocumentTypeHelper.Get(tab.ContentTypeAlias, session);
                                if (docType != null)
                                {
                                    var tabForProp = ContentTypeHelper.GetPropertyGroupWithCaption(prop.TabCaption, docType, session);
                                    if (tabForProp != null)
                                    {
                                        existing.CmsPropertyTypeGroup = tabForProp;
                                    }
                                }
                            }
                        }
                    }

                    if (isNewProp)
                    {
                        session.Save(existing);
                        // After the new property type is saved,
                        // PropertyDataHelper.AddMissingForType is called for this content type and
                        // that property.
                        PropertyDataHelper.AddMissingForType(ct, existing, true, session);
                    }
                    else
                        session.Update(existing);
                }
            }

            // Property types are removed only when unique ids are supported and every incoming
            // property carries a non-empty UniqueId. Otherwise no property type is deleted.
            // Example: incoming {A,B}, existing {A,B,C} deletes C.
            if (UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds &&
                docTypeObject.Properties.All(x => x.UniqueId != Guid.Empty))
            {
                var idsInDeploy = docTypeObject.Properties.Select(x => x.UniqueId).Distinct();
                var propTypesToRemove = existingPropertyTypes.Where(x => !idsInDeploy.Contains(x.UniqueId));

                // ToArray fixes the set of rows to remove before the deletes run against the
                // session.
                foreach (var removeProp in propTypesToRemove.ToArray())
                {
                    // The property's data rows are deleted with raw SQL before the property type
                    // row itself is deleted.
                    session.CreateSQLQuery("DELETE FROM cmsPropertyData WHERE propertytypeid=:propertytypeid")
                           .SetParameter("propertytypeid", removeProp.Id)
                           .ExecuteUpdate();
                    session.Delete(removeProp);
                }
            }

            return docTypeObject;
        }

        /// <summary>
        /// Accepts either a node GUID or an alias in itemId.Id and returns null when no content
        /// type matches.
        /// </summary>
        public override DocumentType RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            var returnId = itemId;

            CmsContentType ctys;
            Guid permId;
            if (Guid.TryParse(itemId.Id, out permId))
            {
                // A GUID is mapped to a node id through the database persistence layer. On a hit,
                // the returned ItemId is rewritten to the alias form that AvailableItems produces.
                var id = this.ExecutionContext.DatabasePersistence.GetNodeId(permId);
                ctys = ContentTypeHelper.Get(id, session);
                if (ctys != null)
                    returnId = new ItemIdentifier(ctys.Alias, itemId.ProviderId);
            }
            else
            {
                ctys = ContentTypeHelper.Get(itemId.Id, session);
            }

            if (ctys == null)
            {
                return null;
            }

            var currentItem = new DocumentType();
            currentItem.ItemId = returnId;
            currentItem.Name = ctys.UmbracoNode.Text;
            currentItem.Description = ctys.Description;
            // Guid.Empty stands in when the node has no unique id.
            currentItem.UniqueId = ctys.UmbracoNode.UniqueId != null ? ctys.UmbracoNode.UniqueId.Value : Guid.Empty;
            currentItem.Alias = ctys.Alias;
            currentItem.Icon = ctys.Icon;
            currentItem.Thumbnail = ctys.Thumbnail;
            currentItem.AllowAtRoot = ctys.AllowAtRoot;
            currentItem.IsContainer = ctys.IsContainer;

            // Tabs are ordered by text. An inherited group reports the alias of the content type
            // that owns its parent group, and any other group reports this type's alias.
            foreach (var t in ContentTypeHelper.GetPropertyTypeGroups(ctys, session).OrderBy(x => x.Text))
            {
                var tab = new Tab { Text = t.Text, SortOrder = t.Sortorder };

                if (t.ParentGroupId != null)
                {
                    var parent = ContentTypeHelper.GetPropertyGroup(t.ParentGroupId.Value, session);
                    tab.ContentTypeAlias = ContentTypeHelper.Alias(parent.ContenttypeNodeId, session);
                }
                else
                {
                    tab.ContentTypeAlias = ctys.Alias;
                }

                currentItem.Tabs.Add(tab);
            }

            // Properties are ordered by alias so that the output order does not depend on database
            // row order.
            var vlats = ContentTypeHelper.GetPropertyTypes(ctys, session).OrderBy(x => x.Alias);

            foreach (var vlat in vlats)
            {
                var varNode = CmsNodeHelper.GetNode(vlat.DataTypeId, session);
                var prop = new ContentTypeProperty
                {
                    Alias = vlat.Alias,
                };
                if (UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds)
                {
                    prop.UniqueId = vlat.UniqueId;
                }
                if (vlat.Description != null)
                {
                    // Newlines are stripped from the description.
                    prop.Description = vlat.Description.Replace(Environment.NewLine, String.Empty);
                }
                prop.Mandatory = vlat.Mandatory;
                prop.Name = vlat.Name;
                prop.Validation = vlat.ValidationRegExp;
                // DataTypeDefinitionId carries the data type node's GUID, which PersistItem later
                // hands to DataTypeHelper.Get.
                prop.DataTypeDefinitionId = varNode.UniqueId.Value;
                prop.SortOrder = vlat.SortOrder;

                var tab = vlat.CmsPropertyTypeGroup;
                if (tab != null)
                {
                    prop.TabCaption = tab.Text;

                    // A property's group that is missing from Tabs (matched by exact text) is
                    // added here. If the owning type's alias cannot be found, ContentTypeAlias is
                    // left unset.
                    if (currentItem.Tabs.FirstOrDefault(x => x.Text == tab.Text) == null)
                    {
                        var t = new Tab { Text = tab.Text, SortOrder = tab.Sortorder };

                        if (tab.ContenttypeNodeId != ctys.UmbracoNode.Id)
                        {
                            var aliasString = ContentTypeHelper.Alias(tab.ContenttypeNodeId, session);
                            if (aliasString != null)
                            {
                                t.ContentTypeAlias = aliasString;
                            }
                        }
                        else
                        {
                            t.ContentTypeAlias = ctys.Alias;
                        }

                        currentItem.Tabs.Add(t);
                    }
                }

                currentItem.Properties.Add(prop);
            }

            // Every linked template alias is added to AllowedTemplates. The link flagged IsDefault
            // sets DefaultTemplate, so if several are flagged, the last one read wins. The list is
            // then sorted.
            foreach (var docType in DocumentTypeHelper.GetAssociatedTemplatesForContentType(ctys.UmbracoNode, session))
            {
                var varNode = TemplateHelper.Get(docType.TemplateNodeId, session);
                if (docType.IsDefault)
                {
                    currentItem.DefaultTemplate = varNode.Alias;
                }
                currentItem.AllowedTemplates.Add(varNode.Alias);
            }
            currentItem.AllowedTemplates = currentItem.AllowedTemplates.OrderBy(x => x).ToList();

            // MasterDocumentTypes is replaced with a fresh list only when there are parents.
            // Otherwise it keeps its initial value.
            var parents = ContentTypeHelper.Parents(ctys, session);
            if (parents.Any())
                currentItem.MasterDocumentTypes = new List<string>();

            foreach (var parent in parents.OrderBy(x => x.Alias))
                currentItem.MasterDocumentTypes.Add(parent.Alias);

            // MasterDocumentType is the parent whose node GUID equals the GUID of this type's
            // parent node in the node tree.
            var masterType = parents.FirstOrDefault(x => x.UmbracoNode.UniqueId == ctys.UmbracoNode.ParentUmbracoNode.UniqueId);
            if (masterType != null)
            {
                currentItem.MasterDocumentType = masterType.Alias;
            }

            // Allowed children are resolved by node id to aliases. Ids with no matching document
            // type are dropped, and the aliases are sorted.
            foreach (var allowedType in ContentTypeHelper.AllowedContentTypes(ctys, session))
            {
                var docType = DocumentTypeHelper.Get(allowedType.AllowedId, session);
                if (docType != null)
                {
                    currentItem.AllowedChildDocumentTypes.Add(docType.Alias);
                }
            }
            currentItem.AllowedChildDocumentTypes = currentItem.AllowedChildDocumentTypes.OrderBy(x => x).ToList();
            return currentItem;
        }     
    }
}
