/*
 * Lists stylesheet nodes for browsing, using the node text both as the display name and as the
 * identifier. A null identifier lists the children of Guid.Empty as the root. Otherwise the Id is
 * looked up through StylesheetHelper.Get and that stylesheet node's children are listed. An Id
 * that matches no stylesheet yields an empty list.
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
    [ItemCrud(typeof(Stylesheet), typeof(NHibernateProvider))]
    public class StylesheetItem : ItemCrud
    {

        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {

            var session = NHibernateProvider.GetCurrentSession();



            List<UmbracoNode> results = new List<UmbracoNode>();

            if (itemId != null)
            {
                // The lookup uses the same string the entries below place in their ItemId, which
                // is the node text.
                var sheet = StylesheetHelper.Get(itemId.Id, session);
                if (sheet != null)
                {
                    // Children are found through the stylesheet node's UniqueId.
                    results = CmsNodeHelper.GetNodeChildren(sheet.UmbracoNode.UniqueId.Value, NodeObjectTypes.Stylesheet, session);
                }
            }
            else
            {
                results = CmsNodeHelper.GetNodeChildren(Guid.Empty, NodeObjectTypes.Stylesheet, session);
            }


            List<SystemItem> sysList = new List<SystemItem>();

            foreach (UmbracoNode node in results)
            {
                SystemItem s = new SystemItem();
                s.Name = node.Text;
                s.ItemId = new ItemIdentifier(node.Text, ProviderIDCollection.stylesheetItemProviderGuid);
                s.Description = "Stylesheet";
                s.Icon = "settingCss.gif";
                // Every entry is marked childless, even though a non-null identifier can still
                // list a stylesheet's node children.
                s.HasChildren = false;
                sysList.Add(s);
            }

            return sysList;
        }
    }
}
