/*
 * Maps nodes in the "scripts" tree with node type "scriptsFolder" to the folder item provider,
 * with the constructor setting the inherited provider properties and GetItemIdentifier turning a
 * tree node into a path identifier.
 */
namespace Umbraco.Courier.UI.CourierTasks.ItemTaskProviders
{
    public class ScriptsFolderTasks : ItemTaskProvider
    {
        public ScriptsFolderTasks()
        {
            Name = "Script folder tasks";
            Description = "Provides UI Tasks for the Umbraco backend, decoupled from the courier core";
            Id = new System.Guid("B92D3C3F-D614-4357-954F-B613EA7F5F44");
            ItemProviderId = Umbraco.Courier.ItemProviders.ProviderIDCollection.folderItemProviderGuid;
            TreeAlias = "scripts";
            TreeNodeTypeAlias = "scriptsFolder";
        }

        public override string GetItemIdentifier(object treeNodeId)
        {
            // The node id is appended to a fixed prefix, so node id "js" gives "~/scripts/js".
            return "~/scripts/" + treeNodeId.ToString();
        }
    }
}
