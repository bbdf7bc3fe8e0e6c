/*
 * Lists templates one level of the template hierarchy at a time. A null identifier lists the
 * top-level templates through GetChildren(null). Otherwise the Id is resolved as a template alias
 * and that template node's children are listed. Entries are keyed by alias, so each can be passed
 * back in to expand it, and an unknown alias gives an empty list.
 */
using System.Collections.Generic;
using System.Web;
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
using NHibernate;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(Template), typeof(NHibernateProvider))]
    public class TemplateItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {

            var session = NHibernateProvider.GetCurrentSession();

            IList<CmsTemplate> result = new List<CmsTemplate>();

            if (itemId != null)
            {
                var tmpl = TemplateHelper.Get(itemId.Id, session);
                if (tmpl != null)
                {
                    // Children are looked up by the parent's numeric node id, not by its alias.
                    result = TemplateHelper.GetChildren(tmpl.UmbracoNode.Id, session);
                }
            }
            else
            {
                result = TemplateHelper.GetChildren(null, session);
            }


            List<SystemItem> sysList = new List<SystemItem>();

            foreach (CmsTemplate tmpl in result)
            {
                SystemItem s = new SystemItem()
                {
                    Name = tmpl.Alias,
                    ItemId = new ItemIdentifier(tmpl.Alias, ProviderIDCollection.templateItemProviderGuid),
                    Description = "Template",
                    Icon = "settingTemplate.gif",
                    HasChildren = ((tmpl.UmbracoNode != null) && (tmpl.UmbracoNode.Id > 0)) && (TemplateHelper.GetChildren(tmpl.UmbracoNode.Id, session).Count > 0)
                };

                sysList.Add(s);
            }
            return sysList;
        }
    }
}
