/*
 * Transfers templates, identified by alias, together with their master template and files. Packing
 * loads the template and adds its parent as a dependency. Depending on the configured render mode,
 * it then either reads the WebForms master page into the item with a checksum or lists the view
 * file as a resource. Extracting persists the template directly and queues a FlushTemplateCache
 * event on the BackOfficeBeforeInstall queue.
 */
using System.IO;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders
{
    public class TemplateItemProvider : GenericItemProvider<Template>
    {
        #region Constructors

        public TemplateItemProvider()
            : base()
        {
            this.Name = "Templates";
            this.Description = "Takes template alias, as an ID, Extracts templates and tracks any child templates using this as a master";
            this.Id = ItemProviderIds.templateItemProviderGuid;
            this.ExtractionDirectory = "templates";
            this.ResorceExtractionOrder = ResourceExtractionOrder.Before;
            this.Index = -90;
            this.ProviderIcon = ProviderIconCollection.template;
        }

        #endregion

        #region Overrides

        public override Template HandleItemExtract(Template item)
        {
            var returnItem = item;

            // Save template
            returnItem = base.DatabasePersistence.PersistItem(returnItem);

            // Clears template cache
            base.ExecutionContext.QueueEvent("FlushTemplateCache", item.ItemId, null, EventManagerSystemQueues.BackOfficeBeforeInstall);

            return returnItem;
        }

        public override Template HandleItemPack(ItemIdentifier id)
        {
            // Obtain Item
            var item = base.DatabasePersistence.RetrieveItem<Template>(id);

            if (item == null)
            {
                return null;
            }

            // A template without a parent alias gets no master dependency; otherwise the
            // dependency id is the parent's alias under this same provider.
            if (!string.IsNullOrEmpty(item.ParentTemplateAlias))
            {
                // Add dependency
                var masterTemplate = new Dependency(base.ExecutionContext.CreateId(item.ParentTemplateAlias, ItemProviderIds.templateItemProviderGuid))
                {
                    ForceHashCheck = true,
                    Name = "Master template: " + item.ParentTemplateAlias
                };
                item.Dependencies.Add(masterTemplate);
            }

            //Get Master page and create hash
            var masterpagePath = Context.Current.MapPath(item.MasterPagePath);
            // Any render mode other than exactly "WebForms" takes the view-file branch, since the
            // string comparison is case-sensitive.
            if (Core.Settings.RenderMode == "WebForms")
            {
                // If the master page file is missing, nothing is read and no resource is added,
                // and no error is raised.
                if (System.IO.File.Exists(masterpagePath))
                {
                    var bytes = System.IO.File.ReadAllBytes(Context.Current.MapPath(item.MasterPagePath));
                    var text = Core.Settings.Encoding.GetString(bytes);
                    item.MasterPageHash = Core.Helpers.IO.CheckSumFromString(text);
                    item.Design = text;
                    item.Resources.Add(item.MasterPagePath);
                }
            }
            else
            {
                // Spaces are stripped from the alias to form the file name, e.g. alias "News Item"
                // gives ~/views/NewsItem.cshtml; whether the file exists is not checked here.
                item.Resources.Add("~/views/" + item.Alias.Replace(" ", "") + ".cshtml");
            }

            return item;
        }

        #endregion
    }
}
