/*
 * Persists and reads a content type through NHibernate. PersistItem finds or creates the
 * cmsContentType row and its node. PerformPersistItem then copies fields and reconciles tabs,
 * property types, compositions and allowed children with the incoming item, and
 * PerformRetrieveItem maps the rows back. Matching prefers unique ids where the host supports them
 * and falls back to alias or caption text. Both directions build the item id the same way, from
 * the node guid or from the alias depending on TransferContentTypesByUniqueIds, so a retrieved
 * item can be persisted back under the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    /// <summary>
    /// Writing and reading of a content type's own row, node, tabs, properties, compositions and
    /// allowed children; subclasses add templates (document types) and member flags (member types).
    /// </summary>
    public abstract partial class ContentTypePersisterBase<T>
    {
        public override T PersistItem(T item)
        {
            if (item == null) throw new ArgumentNullException("item");

            if (item.ItemId == null)
            {
                // A new item receives a fresh guid-based id before anything is looked up.
                item.ItemId = ExecutionContext.CreateNewGuidId(ItemProviderId);
            }
            item.SyncUniqueId(x => x.UniqueId, (x, g) => x.UniqueId = g);

            var session = GetCurrentSession();
            CmsContentType ct = null;
            // The guid lookup only runs when the host transfers content types by unique id.
            // Otherwise, or when that lookup finds nothing, the alias decides.
            if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
            {
                ct = ContentTypeCompositionHelper.GetByGuid(item.UniqueId, session);
            }
            if (ct == null)
            {
                ct = ContentTypeCompositionHelper.Get(item.Alias, session);
                // Same alias under another guid: re-key it, so one alias never exists twice.
                if (ct != null && item.UniqueId != Guid.Empty && ct.UmbracoNode.UniqueId != item.UniqueId)
                {
                    // The id handed to ChangeUniqueId is built from the existing row's current
                    // guid, and that row is moved to the incoming guid.
                    ChangeUniqueId(ExecutionContext.CreateId(ct.UmbracoNode.UniqueId.ToString(), ItemProviderId), item.UniqueId);
                }
            }
            if (ct == null)
            {
                // A type found by neither guid nor alias gets a new node and row.
                // PerformPersistItem fills in the rest, including the real parent.
                var node = CmsNodeHelper.Create(item.Name, item.UniqueId, UmbracoNodeObjectType, session);
                CmsNodeHelper.TryUpdateParentNode(node, Guid.Empty, session);
                ct = new CmsContentType { UmbracoNode = node, Alias = item.Alias, Icon = item.Icon, Thumbnail = item.Thumbnail };
                session.Save(ct);
            }

            item = PerformPersistItem(item, ct, session);
            session.Update(ct);
            // The hierarchy cache is cleared after every write, because the parent and the
            // compositions may have changed.
            ContentTypeHelper.ClearContentTypeIdToCtHierarchyIdsCache();

            // The returned id follows the same rule as PerformRetrieveItem, so the caller sees the
            // id this side will answer to.
            item.ItemId.Id = UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds ? ct.UmbracoNode.UniqueId.ToString() : ct.Alias;
            return item;
        }

        protected virtual T PerformPersistItem(T item, CmsContentType ct, ISession session)
        {
            var node = ct.UmbracoNode;
            // A stored alias of null is not counted as an alias change.
            if (ct.Alias != item.Alias && ct.Alias != null) item.AnyAliasesChanged = true;
            ct.Alias = item.Alias;
            ct.Description = item.Description;
            ct.Icon = item.Icon;
            ct.Thumbnail = item.Thumbnail;
            ct.AllowAtRoot = item.AllowAtRoot;
            ct.IsContainer = item.IsContainer;
            node.Text = item.Name;

            var composition = item as ContentTypeCompositionBase;
            var parentNodeGuid = Guid.Empty;
            // The master type becomes the node's parent only when the item is not placed in a
            // container. An unknown master alias leaves the parent guid empty.
            if (composition != null && !string.IsNullOrEmpty(composition.MasterContentType) && !item.ParentContainerId.HasValue)
            {
                var master = ContentTypeCompositionHelper.Get(composition.MasterContentType, session);
                if (master != null) parentNodeGuid = master.UmbracoNode.UniqueId.Value;
            }
            CmsNodeHelper.TryUpdateParentNode(node, parentNodeGuid, session);
            if (item.ParentContainerId.HasValue)
            {
                ContainerHelper.PutInContainer(item.ParentContainerId.Value, ct, session);
            }
            session.Update(node);

            // tabs of this type
            var groups = ct.PropertyGroups.ToList();
            // Only tabs that belong to this type are written. Tabs whose ContentTypeAlias names
            // another type are skipped.
            foreach (var tab in item.Tabs.Where(x => x.ContentTypeAlias == item.Alias))
            {
                var group = UmbracoCompatibilityHelper.PropertyTypeGroupsHaveUniqueIds && tab.UniqueId != Guid.Empty
                    ? groups.FirstOrDefault(x => x.UniqueId == tab.UniqueId)
                    : null;
                // The caption match ignores surrounding spaces, so " Content " finds a stored
                // "Content". A tab matched neither way is added to both the local list and the
                // collection, so later captions can match it.
                if (group == null) group = groups.FirstOrDefault(x => (x.Text ?? "").Trim() == (tab.Text ?? "").Trim());
                if (group == null)
                {
                    group = new CmsPropertyTypeGroup { ContenttypeNodeId = node.Id };
                    groups.Add(group);
                    ct.PropertyGroups.Add(group);
                }
                group.Text = tab.Text;
                group.Sortorder = tab.SortOrder;
                if (tab.UniqueId != Guid.Empty) group.UniqueId = tab.UniqueId;
                session.SaveOrUpdate(group);
            }

            // property types
            var existingTypes = ct.PropertyTypes.ToList();
            foreach (var prop in item.Properties)
            {
                var dataType = DataTypeHelper.Get(prop.DataTypeDefinitionId, session);
                // A property whose data type is not found on this side is not written. Its unique
                // id still counts in the removal check below, so an existing row for it survives.
                if (dataType == null) continue;

                var pt = UseUniquePropertyTypeIds && prop.UniqueId != Guid.Empty
                    ? existingTypes.FirstOrDefault(x => x.UniqueId == prop.UniqueId)
                    : null;
                // Matching by unique id happens only when UseUniquePropertyTypeIds is set, with
                // the alias as the fallback. A match by unique id that has a different alias marks
                // an alias change.
                if (pt == null) pt = existingTypes.FirstOrDefault(x => x.Alias == prop.Alias);
                if (pt == null)
                {
                    pt = new CmsPropertyType { CmsContentType = ct };
                    existingTypes.Add(pt);
                    ct.PropertyTypes.Add(pt);
                }
                else if (pt.Alias != prop.Alias)
                {
                    item.AnyAliasesChanged = true;
                }
                // new ones keep the incoming id, else property values cannot be matched on this side
                if (prop.UniqueId != Guid.Empty) pt.UniqueId = prop.UniqueId;
                else if (pt.UniqueId == Guid.Empty) pt.UniqueId = Guid.NewGuid();
                pt.Alias = prop.Alias;
                pt.Name = prop.Name;
                pt.Description = prop.Description;
                pt.Mandatory = prop.Mandatory;
                pt.ValidationRegExp = prop.Validation;
                pt.SortOrder = prop.SortOrder;
                pt.DataTypeId = dataType.UmbracoNode.Id;
                // A property with no caption is left without a group. Otherwise the groups written
                // above are searched by trimmed caption first, and then the helper is asked.
                pt.CmsPropertyTypeGroup = string.IsNullOrEmpty(prop.TabCaption)
                    ? null
                    : groups.FirstOrDefault(x => (x.Text ?? "").Trim() == prop.TabCaption.Trim())
                      ?? ContentTypeHelper.GetPropertyGroupWithCaption(prop.TabCaption, ct, session);
                session.SaveOrUpdate(pt);
            }

            // removal only when every incoming property carries a unique id
            if (item.Properties.All(x => x.UniqueId != Guid.Empty))
            {
                // Only rows already in the database (Id > 0) are candidates for removal. An empty
                // Properties list passes the All check, so every stored property type of the type
                // is then removed. Property values are deleted by SQL before the type row, since
                // they reference its id.
                var ids = item.Properties.Select(x => x.UniqueId).ToList();
                foreach (var pt in existingTypes.Where(x => x.Id > 0 && !ids.Contains(x.UniqueId)).ToArray())
                {
                    session.CreateSQLQuery("DELETE FROM cmsPropertyData WHERE propertytypeid=:propertytypeid")
                           .SetParameter("propertytypeid", pt.Id)
                           .ExecuteUpdate();
                    ct.PropertyTypes.Remove(pt);
                    session.Delete(pt);
                }
            }

            if (composition != null)
            {
                // compositions
                var parents = (composition.MasterContentTypes ?? new List<string>())
                    .Select(x => ContentTypeCompositionHelper.Get(x, session)).Where(x => x != null).Select(x => x.UmbracoNode.Id).ToList();
                // Reconciles in one pass: an existing relation whose parent is in the wanted list
                // is kept and taken off the list, others are deleted, and whatever remains in the
                // list is added. Example: with wanted [A, B] and stored [B, C], B stays, C is
                // deleted and A is saved. Aliases that resolve to no type are dropped.
                foreach (var rel in ct.ParentRelations.ToArray())
                {
                    if (!parents.Remove(rel.ParentId))
                    {
                        ct.ParentRelations.Remove(rel);
                        session.Delete(rel);
                    }
                }
                foreach (var parentId in parents)
                {
                    session.Save(new CmsContentType2ContentType { ChildId = node.Id, ParentId = parentId });
                }
                ContentTypeHelper.ClearContentTypeIdToCtHierarchyIdsCache();

                // allowed children
                var allowed = (composition.AllowedChildContentTypes ?? new List<string>())
                    .Select(x => ContentTypeCompositionHelper.Get(x, session)).Where(x => x != null).Select(x => x.UmbracoNode.Id).ToList();
                // Allowed children go through the same keep, delete and add pass, keyed on
                // AllowedId.
                foreach (var a in ct.AllowedContentTypes.ToArray())
                {
                    if (!allowed.Remove(a.AllowedId))
                    {
                        ct.AllowedContentTypes.Remove(a);
                        session.Delete(a);
                    }
                }
                foreach (var allowedId in allowed)
                {
                    session.Save(new CmsContentTypeAllowedContentType { Id = node.Id, AllowedId = allowedId });
                }
            }

            return item;
        }

        protected virtual T PerformRetrieveItem(ItemIdentifier itemId, CmsContentType ct, ISession session)
        {
            var node = ct.UmbracoNode;
            var item = new T
            {
                ItemId = ExecutionContext.CreateId(UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds ? node.UniqueId.ToString() : ct.Alias, ItemProviderId),
                Name = node.Text,
                Alias = ct.Alias,
                Description = ct.Description,
                Icon = ct.Icon,
                Thumbnail = ct.Thumbnail,
                AllowAtRoot = ct.AllowAtRoot,
                IsContainer = ct.IsContainer,
                UniqueId = node.UniqueId.Value
            };

            // A container parent is reported only when the subclass names a container node type
            // and the parent node is of that type.
            if (ContainerTypeId != Guid.Empty && node.ParentUmbracoNode != null && node.ParentUmbracoNode.NodeObjectType == ContainerTypeId)
            {
                item.ParentContainerId = node.ParentUmbracoNode.UniqueId;
            }

            // A path such as "-1,1050,1062" becomes three ids. Ids with no known unique id are
            // left out, so the result lists only the guids that resolve, in path order.
            var pathIds = (node.Path ?? "").Split(',').Select(x => int.Parse(x)).ToArray();
            var guids = ExecutionContext.DatabasePersistence.GetUniqueIds(pathIds);
            item.PathGuids = string.Join(",", pathIds.Where(guids.ContainsKey).Select(x => guids[x].ToString()));

            // Tabs are read ordered by caption and properties by alias, so two reads of the same
            // rows give the same order.
            foreach (var g in ct.PropertyGroups.OrderBy(x => x.Text))
            {
                item.Tabs.Add(new Tab { Text = g.Text, SortOrder = g.Sortorder, ContentTypeAlias = ct.Alias, UniqueId = AssignTabUniqueId(g, ct) });
            }

            foreach (var pt in ct.PropertyTypes.OrderBy(x => x.Alias))
            {
                var dataType = DataTypeHelper.Get(pt.DataTypeId, session);
                // Line breaks are stripped from descriptions, and a missing data type is reported
                // as Guid.Empty.
                item.Properties.Add(new ContentTypeProperty
                {
                    UniqueId = AssignPropertyUniqueId(pt, ct),
                    Alias = pt.Alias,
                    Name = pt.Name,
                    Description = pt.Description == null ? null : pt.Description.Replace("\r", "").Replace("\n", ""),
                    Mandatory = pt.Mandatory,
                    Validation = pt.ValidationRegExp,
                    SortOrder = pt.SortOrder,
                    DataTypeDefinitionId = dataType == null ? Guid.Empty : dataType.UmbracoNode.UniqueId.Value,
                    TabCaption = pt.CmsPropertyTypeGroup == null ? null : pt.CmsPropertyTypeGroup.Text
                });
            }

            return item;
        }
    }
}
