/*
 * Shared base for persisters of content-type-like items. Subclasses supply the provider id, node
 * object type, container type, composition helper and whether property unique ids are used. The
 * base lists the content types of its node object type, each keyed by node unique id or by alias
 * as the compatibility setting chooses. It retrieves one by guid or, failing that, by the raw id
 * through the composition helper, and then hands it to PerformRetrieveItem. It can also replace a
 * node's unique id, and it yields stable guids for tabs and property types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    public abstract partial class ContentTypePersisterBase<T> : NHibernateItemCrud<T> where T : ContentTypeBase, new()
    {
        protected ContentTypePersisterBase()
        {
            // Child lookups in AvailableItems stay off unless a subclass overrides HasHierarchy.
            HasHierarchy = false;
        }

        protected abstract Guid ItemProviderId { get; }
        protected abstract Guid UmbracoNodeObjectType { get; }
        protected abstract Guid ContainerTypeId { get; }

        protected virtual bool HasHierarchy { get; private set; }

        protected abstract bool UseUniquePropertyTypeIds { get; }
        protected abstract ContentTypeHelperBase<T> ContentTypeCompositionHelper { get; }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Looks up the content type by guid or by alias, using the same key choice as
        /// AvailableItems. An empty or unparsable guid, or a type that cannot be found, leaves
        /// everything unchanged without an error. Only the node row is updated.
        /// </summary>
        internal void ChangeUniqueId(ItemIdentifier itemId, Guid newId)
        {
            if (itemId == null)
            {
                throw new ArgumentNullException("itemId");
            }

            if (itemId.Id == null)
            {
                throw new ArgumentException("itemId.Id");
            }

            var session = base.GetCurrentSession();

            CmsContentType obj = null;

            if (UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
            {
                // try by uniqueId string
                Guid uniqueIdAsGuid;
                if (Guid.TryParse(itemId.Id, out uniqueIdAsGuid) && uniqueIdAsGuid != Guid.Empty)
                {
                    obj = ContentTypeHelper.GetByGuid(uniqueIdAsGuid, UmbracoNodeObjectType, session);
                }
            }
            else
            {
                obj = ContentTypeHelper.Get(itemId.Id, this.UmbracoNodeObjectType, session);
            }

            if (obj != null)
            {
                obj.UmbracoNode.UniqueId = newId;
                session.Update(obj.UmbracoNode);
            }
        }

        public override sealed List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var session = base.GetCurrentSession();
            var items = ContentTypeHelper.All(itemId, UmbracoNodeObjectType, session);

            var systemItems = new List<SystemItem>();
            foreach (var ct in items.OrderBy(x => x.UmbracoNode.Text))
            {

                // The id form matches what ChangeUniqueId and RetrieveItem look up, so both must
                // follow the same TransferContentTypesByUniqueIds setting.
                var systemItem = new SystemItem
                    {
                        ItemId =
                            base.ExecutionContext.CreateId(UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds
                                                        ? ct.UmbracoNode.UniqueId.ToString()
                                                        : ct.Alias, ItemProviderId),
                        Name = ct.UmbracoNode.Text,
                        Description = ct.Description,
                        Icon = "icon-item-arrangement"
                    };

                if (HasHierarchy)
                {
                    // Runs one more All query per listed item, using that item's id as the parent.
                    systemItem.HasChildren = ContentTypeHelper.All(systemItem.ItemId, UmbracoNodeObjectType, session).Any();
                }

                systemItems.Add(systemItem);
            }

            return systemItems;
        }

        public override sealed T RetrieveItem(ItemIdentifier itemId)
        {
            var session = base.GetCurrentSession();
            CmsContentType contentType = null;

            Guid guidId;
            // An empty guid is not looked up. A guid that resolves to no content type falls
            // through to the composition helper, which is given the raw id string.
            if (Guid.TryParse(itemId.Id, out guidId))
            {
                if (guidId != Guid.Empty)
                {
                    var id = base.ExecutionContext.DatabasePersistence.GetNodeId(guidId);
                    contentType = ContentTypeHelper.Get(id, session);
                }
            }

            if (contentType == null)
            {
                contentType = ContentTypeCompositionHelper.Get(itemId.Id, session);
            }

            if (contentType == null)
                return null;

            return PerformRetrieveItem(itemId, contentType, session);
        }

        protected virtual Guid AssignTabUniqueId(CmsPropertyTypeGroup tab, CmsContentType contentType)
        {
            // A tab without a stored unique id gets Guid.Empty.
            if (!tab.UniqueId.HasValue)
            {
                return Guid.Empty;
            }

            return tab.UniqueId.Value;
        }

        protected virtual Guid AssignPropertyUniqueId(CmsPropertyType pt, CmsContentType contentType)
        {
            if (UseUniquePropertyTypeIds && pt.UniqueId != Guid.Empty)
            {
                return pt.UniqueId;
            }
            else
            {
                // Used when unique ids are off or the stored one is empty. The guid comes from the
                // property alias, the content type alias and the node object type, so renaming the
                // property or its content type changes it.
                return (pt.Alias + contentType.Alias + contentType.UmbracoNode.NodeObjectType).ToGuid();
            }
        }
    }
}
