/*
 * Shared base for content-like items stored as CMS nodes: it fills in defaults before an item is
 * saved, lists the child nodes of a given node as selectable items, and gives subclasses a mapper
 * that builds a new item from an UmbracoNode. Subclasses supply the node object type, item
 * provider id, description and icon that the listing and id creation use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Interfaces;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    public abstract class ContentItemPersister<T> : NHibernateItemCrud<T> where T : ContentBase, new()
    {
        protected abstract Guid ContentObjectType { get; }

        protected abstract Guid ContentItemProviderId { get; }

        protected abstract string SystemItemDescription { get; }

        protected abstract string SystemItemIcon { get; }

        /// <summary>
        /// Only fills in defaults: a new guid-based ItemId when none is set, a synced UniqueId, and
        /// the local current time when CreateDate still has its default value. Nothing is written
        /// to the session here.
        /// </summary>
        public override T PersistItem(T item)
        {
            if (item == null) throw new ArgumentNullException("item");

            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewGuidId(ContentItemProviderId);
            }

            //ensure the unique key is set.
            item.SyncUniqueId(x => x.UniqueId, (c, guid) => c.UniqueId = guid);

            //ensure somethings set
            if (item.CreateDate == default(DateTime))
            {
                item.CreateDate = DateTime.Now;
            }
            return item;
        }

        public sealed override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var nhSession = GetCurrentSession();
            Guid parent;
            IList<UmbracoNode> childNodes = new List<UmbracoNode>();

            // A null itemId lists the root-level nodes, using Guid.Empty as the parent; an id that
            // does not parse as a guid yields an empty list rather than an error.
            if (itemId != null)
            {
                if (Guid.TryParse(itemId.Id, out parent))
                {
                    childNodes = CmsNodeHelper.GetNodeChildren(parent, ContentObjectType, nhSession);
                }
            }
            else
            {
                childNodes = CmsNodeHelper.GetNodeChildren(Guid.Empty, ContentObjectType, nhSession);
            }

            List<SystemItem> items = new List<SystemItem>();
            foreach (UmbracoNode cmsNode in childNodes)
            {
                // Nodes without a unique id are skipped, because the item id is built from that
                // guid.
                if (cmsNode.UniqueId != null)
                {
                    SystemItem item = (new SystemItem
                        {
                            Name = cmsNode.Text,
                            ItemId = ExecutionContext.CreateId(cmsNode.UniqueId.ToString(), ContentItemProviderId),
                            Description = SystemItemDescription,
                            SortOrder = cmsNode.SortOrder,
                            Icon = SystemItemIcon,
                            HasChildren = cmsNode.ChildUmbracoNodes.Count > 0
                        });
                    items.Add(item);
                }
            }
            return items;
        }

        protected T CreateAndMapProperties(ItemIdentifier itemId, UmbracoNode source, ISession session)
        {
            var returnItem = new T
            {
                ItemId = itemId,
                Name = source.Text,
                UniqueId = source.UniqueId.Value,
                SortOrder = source.SortOrder,
                Level = source.Level,
                CreateDate = source.CreateDate,
                User = source.User.UserLogin
            };
            // Only nodes deeper than level 1 get a parent unique id; for example, a level 2 node
            // takes its parent's guid. UniqueId.Value here and above throws if a node has no guid.
            if (source.Level > 1)
            {
                returnItem.ParentUniqueId = source.ParentUmbracoNode.UniqueId.Value;
            }


            returnItem.Relations = RelationHelper.ConvertAllRelations(RelationHelper.GetAllRelations(source).ToArray());

            //load the user
            returnItem.User = source.User.UserLogin;

            // Tags are checked through the session passed in by the caller, not through
            // GetCurrentSession.
            returnItem.HasTags = TagHelper.NodeHasTags(source, session);

            return returnItem;
        }
    }
}
