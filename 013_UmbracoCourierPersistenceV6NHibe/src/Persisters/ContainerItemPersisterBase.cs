/*
 * Reads, lists and saves folder-like container nodes through the current NHibernate session, and
 * subclasses choose which node object type and item provider id apply. Listing and saving go
 * through ContainerHelper, while retrieval queries UmbracoNode directly by unique id. After a
 * save, ItemId.Id and UniqueId both come from the stored node, so a later RetrieveItem with that
 * id finds the same row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    public abstract class ContainerItemPersisterBase<T> : NHibernateItemCrud<T> where T : Container, new()
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        protected abstract Guid UmbracoNodeObjectType { get; }

        protected abstract Guid ItemProviderId { get; }

        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var nhSession = GetCurrentSession();
            // The itemId argument is ignored: every container of the object type comes back in one
            // flat list, ordered by name.
            var children = ContainerHelper.GetAll(UmbracoNodeObjectType, nhSession).ToList()
                                          .OrderBy(x => x.Text);

            var items = new List<SystemItem>();
            foreach (var container in children)
            {
                var item = new SystemItem {
                    ItemId = ExecutionContext.CreateId(container.UniqueId.ToString(), ItemProviderId),
                    Name = container.Text,
                    Icon = "icon-folder"
                };
                items.Add(item);
            }
            return items;
        }

        public override T PersistItem(T item)
        {
            if (item == null) throw new ArgumentNullException("item");

            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewGuidId(ItemProviderId);
            }

            //ensure the unique key is set.
            item.SyncUniqueId(x => x.UniqueId, (x, guid) => x.UniqueId = guid);

            var nhSession = GetCurrentSession();
            // An empty UniqueId skips the lookup and always leads to creating a new node; any
            // other guid updates the matching node if one exists, or creates one otherwise.
            var nodeResult = item.UniqueId == Guid.Empty
                                 ? null
                                 : ContainerHelper.GetByGuid(item.UniqueId, nhSession);

            if (nodeResult == null)
            {
                nodeResult = ContainerHelper.Create(item, UmbracoNodeObjectType, nhSession);
                nhSession.Save(nodeResult);
                // Both identifiers are read back from the saved node, so the returned item carries
                // the node's guid even if it differs from the incoming one; UniqueId.Value throws
                // if the node has none.
                item.ItemId.Id = nodeResult.UniqueId.ToString();
                item.UniqueId = nodeResult.UniqueId.Value;

            }
            else
            {
                //update
                nodeResult = ContainerHelper.Update(item, nodeResult, nhSession);
                nhSession.Update(nodeResult);
                item.ItemId.Id = nodeResult.UniqueId.ToString();
                item.UniqueId = nodeResult.UniqueId.Value;
            }
            return item;
        }

        public override T RetrieveItem(ItemIdentifier itemId)
        {
            var nhSession = GetCurrentSession();
            // Guid.Parse throws FormatException for an id that is not a guid. The query matches
            // any UmbracoNode with that unique id without checking its object type, and null is
            // returned when there is no match.
            var result = nhSession.CreateCriteria<UmbracoNode>()
                .Add(Restrictions.Eq("UniqueId", Guid.Parse(itemId.Id)))
                .SetMaxResults(1).UniqueResult<UmbracoNode>();

            if (result == null) return null;

            var retItem = new T
            {
                ItemId = itemId,
                Name = result.Text
            };

            if (result.UniqueId.HasValue)
            {
                retItem.UniqueId = result.UniqueId.Value;
            }

            //handle the parent
            if (result.ParentUmbracoNode != null)
            {
                // Parent guid and parent object type are copied only when the node has a parent;
                // otherwise they keep their defaults.
                retItem.ParentId = result.ParentUmbracoNode.UniqueId;
                retItem.ParentType = result.ParentUmbracoNode.NodeObjectType;
            }

            return retItem;
        }
    }
}
