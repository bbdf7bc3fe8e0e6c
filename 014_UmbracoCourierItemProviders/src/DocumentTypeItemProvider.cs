/*
 * Item provider for document types that builds on the shared content type provider. Extraction
 * runs the base extraction, then queues an instant content type cache clear. When any alias
 * changed, it also queues an instant XML rebuild and, for deployment completion, a cache refresh
 * and an index rebuild. Packing takes the base item, turns an empty description into null, and
 * adds template dependencies: the default template only, or all allowed templates when
 * includeAllTemplates is true.
 */
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders
{
    public class DocumentTypeItemProvider : ContentTypeItemProvider<DocumentType>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentTypeItemProvider()
        {
            this.Name = "Document types";
            this.Description = "Takes a documentType alias as the item ID";
            this.Id = ItemProviderIds.documentTypeItemProviderGuid;
            this.ExtractionDirectory = "documenttypes";
            // Index -50, compared with -100 for the container providers.
            this.Index = -50;
            this.ProviderIcon = "icon-item-arrangement";
        }

        /// <summary>
        /// Setting key name handed to the base provider for this item type.
        /// </summary>
        protected override string IncludeContentTypesSettingsKey
        {
            get { return "includeChildDocumentTypes"; }
        }

        protected override string MasterContentTypeNamePrefix
        {
            get { return "Document type: "; }
        }

        protected override string AllowedContentTypesNamePrefix
        {
            get { return "Allowed Document type: "; }
        }

        public override DocumentType HandleItemExtract(DocumentType item)
        {
            // Events below are queued only after base extraction returns without throwing.
            base.HandleItemExtract(item);

            ExecutionContext.QueueEvent("ClearContentTypeCache", item.ItemId, null, EventManagerSystemQueues.Instant);

            // When no alias changed, the cache clear above is the only event queued.
            if (item.AnyAliasesChanged)
            {
                ExecutionContext.QueueEvent("RebuildXmlStructuresForDocuments", item.ItemId, null, EventManagerSystemQueues.Instant);
                // These two run at deployment completion instead of immediately.
                ExecutionContext.QueueEvent("RefreshCache", null, null, EventManagerSystemQueues.DeploymentComplete);
                ExecutionContext.QueueEvent("RebuildLuceneIndexes", null, null, EventManagerSystemQueues.DeploymentComplete);
            }

            return item;
        }

        public override DocumentType HandleItemPack(ItemIdentifier id)
        {
            var item = base.HandleItemPack(id);

            if (item == null)
                return null;

            var settings = ExecutionContext.SettingsManager.GetItemProviderConfigurationKeys(this);
            // The Contains check avoids a missing-key lookup, and ToLower makes True or TRUE count
            // as on.
            var includeAllTemplates = settings.Keys.Contains("includeAllTemplates") && settings["includeAllTemplates"].ToLower() == "true";

            // Normalizes the empty string to null; a whitespace-only description is left as is.
            if (item.Description == string.Empty)
                item.Description = null;

            foreach (var template in item.AllowedTemplates)
            {
                // Example: with the setting off, DefaultTemplate home, and allowed templates
                // [home, blog], only home becomes a dependency; with it on, both do. A default
                // template that is not in AllowedTemplates gets no dependency.
                if (template == item.DefaultTemplate || includeAllTemplates)
                {
                    var dependency = new Dependency();
                    // The dependency id is the template alias under the template provider's id.
                    dependency.ItemId = ExecutionContext.CreateId(template, ItemProviderIds.templateItemProviderGuid);
                    dependency.Name = "Template: " + template;
                    item.Dependencies.Add(dependency);
                }
            }

            return item;
        }
    }
}
