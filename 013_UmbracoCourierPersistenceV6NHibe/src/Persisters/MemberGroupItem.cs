/*
 * Stores member groups as plain nodes of the MemberGroup object type, identified by their unique
 * Guid. AvailableItems lists the top-level group nodes, PersistItem creates a node or renames an
 * existing one, and RetrieveItem reads a node back into a MemberGroup. The item's Id must always
 * be a Guid string, since PersistItem and RetrieveItem parse it with new Guid.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(MemberGroup), typeof(NHibernateProvider))]
    public class MemberGroupItem : NHibernateItemCrud<MemberGroup>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            // Groups are flat, so a request for the children of any item returns an empty list;
            // only a call with a null itemId lists the groups.
            if (itemId != null)
            {
                return new List<SystemItem>();
            }
            var session = GetCurrentSession();
            var items = new List<SystemItem>();
            // Nodes are fetched with Guid.Empty as the parent, and each becomes a leaf item whose
            // id is its unique Guid.
            var roots = CmsNodeHelper.GetNodeChildren(Guid.Empty, UmbracoNodeObjectTypeIds.MemberGroup, session);
            foreach (var umbracoNode in roots)
            {
                items.Add(new SystemItem()
                {
                    Name = umbracoNode.Text,
                    ItemId = ExecutionContext.CreateId(umbracoNode.UniqueId.ToString(), ItemProviderIds.memberGroupItemProviderGuid),
                    HasChildren = false
                });
            }

            return items;
        }

        public override MemberGroup PersistItem(MemberGroup item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewGuidId(ItemProviderIds.memberGroupItemProviderGuid);
            }

            var session = GetCurrentSession();

            // new Guid throws a FormatException when Id is not in Guid form.
            var groupId = new Guid(item.ItemId.Id);
            // An all-empty Guid skips the lookup, so the group is created.
            var entity = groupId == Guid.Empty ? null : CmsNodeHelper.GetNode(groupId, session);

            if (entity == null)
            {
                // entity not found, create a new one
                entity = CmsNodeHelper.Create(item.Name, groupId, UmbracoNodeObjectTypeIds.MemberGroup, session);
                // SaveAndSetPath gives the new node its path -1,{id} (a plain Save left the placeholder -1).
                CmsNodeHelper.SaveAndSetPath(entity, session);
                // The item's UniqueId and Id are taken from the saved node, so they match what
                // RetrieveItem will look up.
                item.UniqueId = entity.UniqueId.Value;
                item.ItemId.Id = item.UniqueId.ToString();
            }
            else
            {
                // existing entity, update
                entity.Text = item.Name;
                // Only the node text is changed on update; level, sort order and the other node
                // fields are left as stored.
                session.Update(entity);
                item.UniqueId = entity.UniqueId.Value;
                item.ItemId.Id = item.UniqueId.ToString();
            }

            return item;
        }

        public override MemberGroup RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();

            // Id must parse as a Guid, and a null itemId throws rather than returning null.
            var entity = CmsNodeHelper.GetNode(new Guid(itemId.Id), session);

            if (entity == null)
            {
                return null;
            }

            var retMemberGroup = new MemberGroup()
            {
                Name = entity.Text,
                ItemId = ExecutionContext.CreateId(itemId.Id, ItemProviderIds.memberGroupItemProviderGuid),
                UniqueId = new Guid(itemId.Id),
                CreateDate = entity.CreateDate,
                Level = entity.Level,
                SortOrder = entity.SortOrder,
                User = entity.User.UserLogin
            };


            return retMemberGroup;
        }
    }
}
