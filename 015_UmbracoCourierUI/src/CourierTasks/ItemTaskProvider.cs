using System;

namespace Umbraco.Courier.UI.CourierTasks
{
    /// <summary>
    /// Maps the nodes of a back-office tree to the items of an item provider, so a node's menu
    /// can deploy the item behind it.
    /// </summary>
    public abstract class ItemTaskProvider : Umbraco.Courier.Core.ProviderBase
    {
        public Guid ItemProviderId { get; set; }
        public string TreeAlias { get; set; }
        public string TreeNodeTypeAlias { get; set; }

        /// <summary>
        /// The item id of a tree node; by default the node id itself.
        /// </summary>
        public virtual string GetItemIdentifier(object treeNodeId)
        {
            return treeNodeId == null ? null : treeNodeId.ToString();
        }
    }
}
