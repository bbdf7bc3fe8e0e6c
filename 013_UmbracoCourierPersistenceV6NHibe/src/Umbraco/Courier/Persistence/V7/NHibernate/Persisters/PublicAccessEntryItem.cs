/*
 * Lists, reads, writes and deletes public access entries through the NHibernate session and the
 * AccessHelper inherited from NHibernateItemCrud<PublicAccessEntry>. Reading turns a stored entry
 * into a PublicAccessEntry whose three node references come from a single GetUniqueIds lookup and
 * whose rules are copied across. Writing first checks that the three referenced nodes exist, and
 * then either defers the item or saves a new or changed entity.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Persisters;

namespace Umbraco.Courier.Persistence.V7.NHibernate.Persisters
{
    [ItemCrud(typeof (PublicAccessEntry), typeof(V6.NHibernate.NHibernateProvider))]
    public class PublicAccessEntryItem : NHibernateItemCrud<PublicAccessEntry>
    {
	 	public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var list = new List<SystemItem>();
            IList<UmbracoAccess> accessEntries;
            var db = GetCurrentSession();
            // A given identifier narrows the listing to at most one entry, and an id that matches
            // nothing gives an empty list rather than null. A null identifier lists every entry.
            if (itemId != null)
            {
                var found = AccessHelper.Get(itemId.Id, db);
                accessEntries = found == null ? new List<UmbracoAccess>() : new List<UmbracoAccess> { found };
            }
            else
            {
                accessEntries = AccessHelper.All(db);
            }
            foreach (var entry in accessEntries)
            {
                var item = new SystemItem
                {
                    Name = entry.Id.ToString(),
                    Description = "Access entry for node: " + entry.NodeId,
                    ItemId = ExecutionContext.CreateId(entry.Id.ToString(), ItemProviderIds.accessItemProviderGuid),
                    HasChildren = false
                };
                list.Add(item);
            }

            return list;
        }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            var db = GetCurrentSession();
            return AccessHelper.Delete(itemId.Id, db);
        }

        public override PublicAccessEntry PersistItem(PublicAccessEntry item)
        {
            var db = GetCurrentSession();
            var protectedNode = CmsNodeHelper.GetNode(item.ProtectedNodeId, db);
            var loginNode = CmsNodeHelper.GetNode(item.LoginNodeId, db);
            var noAccessNode = CmsNodeHelper.GetNode(item.NoAccessNodeId, db);
            // If any of the three referenced nodes is missing, nothing is written to the session
            // and the same item goes back with PostProcess set.
            if (protectedNode == null || loginNode == null || noAccessNode == null)
            {
                //mark for further processing
                item.PostProcess = true;
                return item;
            }

            // The item's own identifier decides between insert and update. No stored entry means
            // Create followed by Save; otherwise Update is applied to the loaded entity, which is
            // then passed to session Update.
            var entry = AccessHelper.Get(item.ItemId.Id, db);
            if (entry == null)
            {
                entry = AccessHelper.Create(item);
                db.Save(entry);
            }
            else
            {
                entry = AccessHelper.Update(item, entry, db);
                db.Update(entry);
            }
            return item;
        }

        public override PublicAccessEntry RetrieveItem(ItemIdentifier itemId)
        {
            var db = GetCurrentSession();
            Guid entryId;
            // Ids that are not Guids return null at once. A valid one is passed on in
            // Guid.ToString() form, lowercase with hyphens, so AccessHelper.Get receives the same
            // format whether the caller used braces, uppercase or none.
            if (Guid.TryParse(itemId.Id, out entryId) == false)
            {
                return null;
            }
            var entry = AccessHelper.Get(entryId.ToString(), db);
            if (entry == null)
            {
                return null;
            }
            var updEntry = new PublicAccessEntry { ItemId = itemId };
            // One lookup resolves all three node ids. The returned item holds the looked-up values
            // rather than the entity's own node ids, and its Name is built from the mapped
            // protected node value.
            var nodeIdLookups = ExecutionContext.DatabasePersistence.GetUniqueIds(new[] { entry.NodeId, entry.LoginNodeId, entry.NoAccessNodeId });
            updEntry.ProtectedNodeId = nodeIdLookups[entry.NodeId];
            updEntry.LoginNodeId = nodeIdLookups[entry.LoginNodeId];
            updEntry.NoAccessNodeId = nodeIdLookups[entry.NoAccessNodeId];
            updEntry.Name = "Access entry for node: " + updEntry.ProtectedNodeId;
            // Rules are copied one by one into new PublicAccessRule objects, keeping each rule's
            // Id, RuleType and RuleValue.
            foreach (var rule in entry.UmbracoAccessRules)
            {
                var updRule = new PublicAccessRule { Id = rule.Id, RuleType = rule.RuleType, RuleValue = rule.RuleValue };
                updEntry.Rules.Add(updRule);
            }
            return updEntry;
        }
    }
}
