using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using System.Web;
using Umbraco.Courier.Persistence;


namespace Umbraco.Courier.ItemProviders
{
    public class DocumentItemProvider : DocumentItemProvider<Document>
    {
        public DocumentItemProvider()
            : base()
        {
            this.Name = "Documents";
            this.Description = "Transfers documents, takes the document uniqueID as key";
            this.Id = ItemProviderIds.documentItemProviderGuid;
            this.ExtractionDirectory = "documents";
            Index = -40;
            ProviderIcon = "icon-document";
        }

        /// <summary>
        /// Tries to find this provider item in the source, if unable to must return core provider item with name
        /// "Name not found" so that the parent provider knows what has failed.
        /// </summary>
        /// <param name="id">
        /// The identifier of the document, converted by the execution context into an item identifier
        /// </param>
        /// <returns>SystemItem describing the document</returns>
        public override SystemItem FindSystemItem(string id)
        {
            // Built with the same provider guid assigned to Id in the constructor.
            ItemIdentifier itemId = this.ExecutionContext.CreateId(id, ItemProviderIds.documentItemProviderGuid);
            Document document = DatabasePersistence.RetrieveItem<Document>(itemId);
            // The default name stays when no document is retrieved, so the caller always gets an
            // entry, never null, and can see the lookup failed.
            SystemItem item = new SystemItem() { Name = "Name not found" };
            if (document != null)
            {
                item.Name = document.Name;
            }
            item.ItemId = itemId;
            item.Description = "Document";
            item.SortOrder = 0;
            item.Icon = "icon-document";
            // Set to true whether or not the document exists or has children.
            item.HasChildren = true;
            return item;
        }
    }

}
