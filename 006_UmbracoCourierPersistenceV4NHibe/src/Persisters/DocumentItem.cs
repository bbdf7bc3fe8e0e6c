/*
 * Lists document nodes one level at a time for browsing: the children of the node whose unique id
 * is itemId.Id, or of Guid.Empty when itemId is null. An itemId that is not a valid Guid yields an
 * empty list instead of an error. Each node becomes a SystemItem keyed by its unique id string, so
 * it can be passed back to expand the next level, and it keeps the node's sort order.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrudAttribute(typeof(Document), typeof(NHibernateProvider))]
    public class DocumentItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            ISession currentSession = NHibernateProvider.GetCurrentSession();
            Guid uniqueId;
            List<UmbracoNode> nodes = new List<UmbracoNode>();
            if (itemId != null )
            {
                // E.g. an Id of "abc" fails TryParse, and nodes stays the empty list created
                // above.
                if (Guid.TryParse(itemId.Id, out uniqueId))
                {
                    nodes = CmsNodeHelper.GetNodeChildren(uniqueId, NodeObjectTypes.Document, currentSession);
                }
            }
            else
            {
                nodes = CmsNodeHelper.GetNodeChildren(Guid.Empty, NodeObjectTypes.Document, currentSession);
            }
            List<SystemItem> returnItems = new List<SystemItem>();
            foreach (EntityClasses.UmbracoNode n in nodes)
            {

                SystemItem item = new SystemItem();
                item.Name = n.Text;
                item.ItemId = new ItemIdentifier(n.UniqueId.ToString(), ProviderIDCollection.documentItemProviderGuid);
                item.Description = "Document";
                item.SortOrder = n.SortOrder;
                item.Icon = "settingDataType.gif";
                // True when the node has at least one child node of any object type.
                item.HasChildren = n.ChildUmbracoNodes.Count > 0;
                returnItems.Add(item);
            }
            return returnItems;
        }
    }
}
