/*
 * Moves stylesheets between Courier Stylesheet items and Umbraco along two paths chosen by
 * UmbracoCompatibilityHelper.StylesheetsInDatabase. When it is true, stylesheets and their
 * properties are node rows reached through NHibernate. In that mode AvailableItems walks
 * stylesheet nodes, and PersistItem creates or updates the stylesheet row and then creates or
 * updates each property by alias. RetrieveItem rebuilds the item together with its properties.
 * When the flag is false, listing goes through Umbraco's FileService, PersistItem writes nothing,
 * and RetrieveItem builds an item from the id alone. In both modes ItemId.Id is the stylesheet
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Stylesheet), typeof(NHibernateProvider))]
    public class StylesheetItem : NHibernateItemCrud<Stylesheet>
    {
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            if (UmbracoCompatibilityHelper.StylesheetsInDatabase)
            {
                var session = GetCurrentSession();
                IList<UmbracoNode> stylesheetChildren = new List<UmbracoNode>();
                // With an itemId, this lists the Stylesheet-typed child nodes of that stylesheet's
                // node. An unknown name leaves the list empty. Without one, it lists
                // Stylesheet-typed children of the Guid.Empty parent key.
                if (itemId != null)
                {
                    CmsStylesheet currentStylesheet = StylesheetHelper.Get(itemId.Id, session);

                    if (currentStylesheet != null)
                    {
                        stylesheetChildren = CmsNodeHelper.GetNodeChildren(currentStylesheet.UmbracoNode.UniqueId.Value, NodeObjectTypes.Stylesheet, session);
                    }
                }
                else
                {
                    stylesheetChildren = CmsNodeHelper.GetNodeChildren(Guid.Empty, NodeObjectTypes.Stylesheet, session);
                }

                var stylesheetItems = new List<SystemItem>();
                foreach (UmbracoNode stylesheetItem in stylesheetChildren)
                {
                    // The node's Text is both the display name and the id. This matches the name
                    // that StylesheetHelper.Get receives and that PersistItem writes back.
                    var newStylesheet = new SystemItem()
                    {
                        Name = stylesheetItem.Text,
                        ItemId = ExecutionContext.CreateId(stylesheetItem.Text, ProviderIDCollection.stylesheetItemProviderGuid),
                        Description = "Stylesheet",
                        Icon = "settingCss.gif",
                        HasChildren = false
                    };
                    stylesheetItems.Add(newStylesheet);
                }
                return stylesheetItems;
            }
            else
            {
                // In file mode stylesheets are flat, so only the root request returns entries.
                if (itemId != null)
                {
                    return new List<SystemItem>();
                }

                IEnumerable<Umbraco.Core.Models.Stylesheet> stylesheets = ApplicationContext.Current.Services.FileService.GetStylesheets();

                var stylesheetItems = new List<SystemItem>();
                foreach (Umbraco.Core.Models.Stylesheet stylesheetItem in stylesheets)
                {
                    var newStylesheet = new SystemItem()
                    {
                        Name = stylesheetItem.Name,
                        ItemId = ExecutionContext.CreateId(stylesheetItem.Name, ProviderIDCollection.stylesheetItemProviderGuid),
                        Description = "Stylesheet",
                        Icon = "settingCss.gif",
                        HasChildren = false
                    };
                    stylesheetItems.Add(newStylesheet);
                }

                return stylesheetItems;
            }
        }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override Stylesheet PersistItem(Stylesheet item)
        {
            // The null check comes before the mode test, so a null item throws in both modes.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // In file mode nothing is stored and the item comes back unchanged.
            if (!UmbracoCompatibilityHelper.StylesheetsInDatabase)
            {
                return item;
            }


            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewStringId(ItemProviderIds.stylesheetItemProviderGuid);
            }

            var session = GetCurrentSession();

            // A null or empty Id skips the lookup and goes straight to creating a new stylesheet
            // row.
            CmsStylesheet cmsStylesheet = string.IsNullOrEmpty(item.ItemId.Id) ? null : StylesheetHelper.Get(item.ItemId.Id, session);

            if (cmsStylesheet == null)
            {
                cmsStylesheet = StylesheetHelper.Create(item, session);
                session.Save(cmsStylesheet);
                // After either branch, item.Id is the node id and ItemId.Id becomes the item's
                // Name. The returned identity is therefore the name, whatever id came in.
                item.Id = cmsStylesheet.NodeId;
                item.ItemId.Id = item.Name;

            }
            else
            {
                cmsStylesheet = StylesheetHelper.Update(item, cmsStylesheet, session);
                session.Update(cmsStylesheet);
                item.Id = cmsStylesheet.NodeId;
                item.ItemId.Id = item.Name;
            }

            // Properties are read after the stylesheet is saved or updated, so NodeId is valid.
            // They are matched to incoming properties by alias. Stored properties whose alias is
            // absent from the item are left as they are.
            List<CmsStylesheetProperty> existingProperties = StylesheetHelper.GetProperties(cmsStylesheet.NodeId, session);

            foreach (StylesheetProperty p in item.Properties)
            {
                // The lambda below captures this local copy of the loop variable.
                StylesheetProperty p1 = p;

                CmsStylesheetProperty existingProperty = existingProperties.FirstOrDefault(x => x.StylesheetPropertyAlias == p1.Alias);

                if (existingProperty != null)
                {
                    existingProperty.StylesheetPropertyValue = p.Value;
                    // A property's display name is stored as its node's Text, the same field
                    // RetrieveItem reads back as Name.
                    existingProperty.UmbracoNode.Text = p.Name;
                    session.Update(existingProperty);
                }
                else
                {
                    // A new property first needs its own node, with a fresh Guid and the
                    // stylesheet's node as parent, saved with its path set. Only then is the
                    // property row that references it saved.
                    UmbracoNode newStylesheetPropertyUmbracoNode = CmsNodeHelper.Create(p.Name, Guid.NewGuid(), NodeObjectTypes.StylesheetProperty, session);
                    newStylesheetPropertyUmbracoNode.ParentUmbracoNode = cmsStylesheet.UmbracoNode;
                    CmsNodeHelper.SaveAndSetPath(newStylesheetPropertyUmbracoNode, session);
                    session.Save(newStylesheetPropertyUmbracoNode);

                    var newStylesheetProperty = new CmsStylesheetProperty
                    {
                        StylesheetPropertyAlias = p.Alias,
                        StylesheetPropertyEditor = null,
                        StylesheetPropertyValue = p.Value,
                        UmbracoNode = newStylesheetPropertyUmbracoNode
                    };


                    session.Save(newStylesheetProperty);

                }

            }
            // Flush sends every pending save and update to the database before the item is
            // returned.
            session.Flush();
            return item;
        }

        public override Stylesheet RetrieveItem(ItemIdentifier itemId)
        {
            if (UmbracoCompatibilityHelper.StylesheetsInDatabase)
            {
                var session = GetCurrentSession();
                CmsStylesheet cmsStylesheet = StylesheetHelper.Get(itemId.Id, session);

                if (cmsStylesheet == null)
                {
                    return null;
                }

                string name = cmsStylesheet.UmbracoNode.Text;
                // The file name comes from the node text. For example, "site" gives
                // "/css/site.css", while Alias takes the stored Filename column.
                string fileName = "/css/" + name + ".css";
                var stylesheet = new Stylesheet
                                     {
                                         ItemId = ExecutionContext.CreateId(name, itemId.ProviderId),
                                         Alias = cmsStylesheet.Filename,
                                         Name = name,
                                         FileName = fileName,
                                         Id = cmsStylesheet.NodeId,
                                         Content = cmsStylesheet.Content
                                     };

                List<CmsStylesheetProperty> properties = StylesheetHelper.GetProperties(cmsStylesheet.NodeId, session);

                foreach (CmsStylesheetProperty p in properties)
                {
                    var newProperty = new StylesheetProperty()
                                          {
                                              Alias = p.StylesheetPropertyAlias,
                                              Name = p.UmbracoNode.Text,
                                              Value = p.StylesheetPropertyValue
                                          };

                    stylesheet.Properties.Add(newProperty);
                }

                return stylesheet;
            }
            else
            {
                // Without database storage, no lookup happens, and Content and Properties stay as
                // a new Stylesheet sets them. An id of "site" gets the "/css/" prefix, then
                // ".css", giving "/css/site.css". An id of "/css/site.css" is left unchanged.
                var stylesheet = new Stylesheet();
                stylesheet.ItemId = itemId;
                stylesheet.Name = itemId.Id;
                stylesheet.FileName = itemId.Id.EnsureStartsWith("/css/");
                if (!stylesheet.FileName.EndsWith(".css"))
                {
                    stylesheet.FileName = stylesheet.FileName + ".css";
                }

                return stylesheet;
            }
        }
    }
}
