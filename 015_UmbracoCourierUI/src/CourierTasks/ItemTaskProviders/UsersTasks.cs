/*
 * Ties the "users" tree and its "users" node type to the user item provider by setting inherited
 * provider properties in the constructor, with no identifier override.
 */
namespace Umbraco.Courier.UI.CourierTasks.ItemTaskProviders
{
    public class UsersTasks : ItemTaskProvider
    {
        public UsersTasks()
        {
            Name = "User tasks";
            Description = "Provides UI Tasks for the Umbraco backend, decoupled from the courier core";
            Id = new System.Guid("DA6DE885-030C-4781-AD34-E957DBBE4DD6");
            ItemProviderId = Umbraco.Courier.ItemProviders.ProviderIDCollection.userItemProviderGuid;
            TreeAlias = "users";
            TreeNodeTypeAlias = "users";
        }
    }
}
