/*
 * Provider for blueprints. It reuses DocumentItemProvider's pack and extract logic and supplies
 * only its identity settings and a lookup that turns one blueprint id into a SystemItem for
 * display.
 */
using System;
using Umbraco.Core.Models;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.ItemProviders
{
    public class BlueprintItemProvider : DocumentItemProvider<Blueprint>
    {
        public BlueprintItemProvider()
        {
            Name = "Blueprints";
            Description = "Transfers blueprints, takes the document uniqueID as key";
            Id = ItemProviderIds.BlueprintItemProviderGuid;
            ExtractionDirectory = "blueprints";
            Index = -40;
            ProviderIcon = "icon-blueprint";
        }

        public override SystemItem FindSystemItem(string id)
        {
            // The raw id string is paired with the blueprint provider's guid, so the lookup and
            // the returned ItemId refer to the same identifier.
            var itemId = ExecutionContext.CreateId(id, ItemProviderIds.BlueprintItemProviderGuid);

            var item = DatabasePersistence.RetrieveItem<Blueprint>(itemId);

            // A missing blueprint still yields a SystemItem with a placeholder name and the
            // requested id, so this method never returns null.
            SystemItem systemItem = new SystemItem { Name = "Name not found" };
            if (item != null)
            {
                systemItem.Name = item.Name;
            }
            systemItem.ItemId = itemId;
            systemItem.Description = "Blueprint";
            systemItem.SortOrder = 0;
            systemItem.Icon = "icon-blueprint";
            systemItem.HasChildren = false;
            return systemItem;
        }
    }
}
