/*
 * Lists media nodes one tree level at a time. A null identifier lists the children of Guid.Empty,
 * which serves as the root here. Otherwise the identifier's Id must parse as a node Guid, and that
 * node's children are listed. Each entry is keyed by its node's UniqueId, so the entry can be
 * passed back in to expand it.
 */
using System.Collections.Generic;
using System.Web;
using System;
using System.Xml;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Utility;
using Umbraco.Courier.Providers.RevisionProviders;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.RepositoryProviders;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(Media), typeof(NHibernateProvider))]
    public class MediaItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            var session = NHibernateProvider.GetCurrentSession();
            Guid nodeId;

            List<UmbracoNode> media = new List<UmbracoNode>();

            if (itemId != null)
            {
                // An Id that is not a valid Guid leaves the list empty instead of throwing.
                if (Guid.TryParse(itemId.Id, out nodeId))
                {
                    media = CmsNodeHelper.GetNodeChildren(nodeId, NodeObjectTypes.Media, session);
                }
            }
            else
            {
                media = CmsNodeHelper.GetNodeChildren(Guid.Empty, NodeObjectTypes.Media, session);
            }

            List<SystemItem> sysList = new List<SystemItem>();
            foreach (UmbracoNode media1 in media)
            {
                SystemItem s = new SystemItem();
                s.Name = media1.Text;
                s.ItemId = new ItemIdentifier(media1.UniqueId.ToString(), ProviderIDCollection.mediaItemProviderGuid);
                s.Description = "Media";
                // Among these persisters, only media entries carry a sort order, copied straight
                // from the node.
                s.SortOrder = media1.SortOrder;
                s.Icon = "mediaPhoto.gif";
                // Counts the node's child collection directly instead of making a separate helper
                // call.
                s.HasChildren = media1.ChildUmbracoNodes.Count > 0;
                sysList.Add(s);
            }
            return sysList;
        }
    }
}
