/*
 * Moves templates between the Courier Template item and the NHibernate template rows, keyed by
 * template alias rather than numeric id. AvailableItems lists the child templates of a given
 * alias, or the root templates when no id is given. RetrieveItem builds a Template from the stored
 * row and resolves its parent alias. PersistItem creates the row when the alias is not found and
 * updates it otherwise. Every method uses the session from GetCurrentSession and leaves lookups to
 * TemplateHelper.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.ItemProviders;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Template), typeof(NHibernateProvider))]
    public class TemplateItem : NHibernateItemCrud<Template>
    {
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            IList<EntityClasses.CmsTemplate> templates = new List<EntityClasses.CmsTemplate>();

            //load the templates
            if (itemId != null)
            {
                // First we need to find out if this itemId belongs to a template,
                // since if it doesn't, a call to GetChildren(null) would 
                // return all root templates
                // itemId.Id is an alias, not an Id
                var template = TemplateHelper.Get(itemId.Id, session);
                // If the alias matches no template, the list stays empty, so an unknown alias
                // yields no items instead of falling through to the root templates.
                if (template != null)
                    templates = TemplateHelper.GetChildren(template.UmbracoNode.Id, session);
            }
            else
                templates = TemplateHelper.GetChildren(null, session);

            //generate items to return
            var items = new List<SystemItem>();

            foreach (var template in templates)
            {
                // HasChildren runs one more GetChildren query for each listed template. A template
                // with no node, or a node id of zero or less, is reported as childless.
                var item = new SystemItem
                {
                    Name = template.Alias,
                    ItemId = base.ExecutionContext.CreateId(template.Alias, ItemProviderIds.templateItemProviderGuid),
                    Description = "Template",
                    Icon = "settingTemplate.gif",
                    HasChildren = (template.UmbracoNode != null && template.UmbracoNode.Id > 0 && TemplateHelper.GetChildren(template.UmbracoNode.Id, session).Count > 0)
                };
                items.Add(item);
            }

            return items;
        }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override Template PersistItem(Template template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("item");
            }

            if (template.ItemId == null)
            {
                template.ItemId = base.ExecutionContext.CreateNewStringId(ItemProviderIds.templateItemProviderGuid);    
            }
            
            var session = GetCurrentSession();

            // An empty or whitespace id skips the lookup, so the item is treated as new and a row
            // is created.
            var dbTemplate = !string.IsNullOrWhiteSpace(template.ItemId.Id) ? TemplateHelper.Get(template.ItemId.Id, session) : null;

            if (dbTemplate == null)
            {
                //create
                dbTemplate = TemplateHelper.Create(template, session);
                session.Save(dbTemplate);
                // The item's id is replaced with the stored alias, so later retrieval by alias
                // finds this row.
                template.ItemId.Id = dbTemplate.Alias;
            }
            else
            {
                //update
                TemplateHelper.Update(template, dbTemplate, session);
                session.Update(dbTemplate);
            }

            return template;
        }
        public override Template RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();

            var dbTemplate = TemplateHelper.Get(itemId.Id, session);

            if (dbTemplate == null) return null;

            // ParentTemplateId starts at 0 and changes only when the Master column branch below
            // finds an existing parent template.
            var template = new Template
            {
                Id = dbTemplate.UmbracoNode.IfNotNull(un => un.Id),
                ItemId = itemId,
                Name = dbTemplate.UmbracoNode.Text,
                Alias = dbTemplate.Alias,
                MasterPagePath = TemplateHelper.GetMasterPageFile(dbTemplate),
                ParentTemplateId = 0
            };

            // The parent is found in one of two ways: through the Master column, which holds the
            // parent's node id, or through the parent node of the template's own node. Only the
            // Master column way sets ParentTemplateId.
            if (UmbracoCompatibilityHelper.TemplatesUseMasterColumn)
            {
                if (dbTemplate.Master != null && dbTemplate.Master > 0)
                {
                    var parentTemplate = TemplateHelper.Get(dbTemplate.Master.Value, session);
                    if (parentTemplate != null)
                    {
                        template.ParentTemplateId = dbTemplate.Master.Value;
                        template.ParentTemplateAlias = parentTemplate.Alias;
                    }
                }
            }
            else
            {
                if (dbTemplate.UmbracoNode.ParentUmbracoNode != null)
                {
                    // The parent node's id is looked up as a template. If no template matches,
                    // ParentTemplateAlias stays unset.
                    var parent = TemplateHelper.Get(dbTemplate.UmbracoNode.ParentUmbracoNode.Id, session);
                    if (parent != null)
                        template.ParentTemplateAlias = parent.Alias;
                }

            }
                

            return template;
        }
    }
}
