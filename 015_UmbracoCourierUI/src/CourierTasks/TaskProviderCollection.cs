using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.UI.Security;

namespace Umbraco.Courier.UI.CourierTasks
{
    /// <summary>
    /// The item task providers of the site, and the ones a user may use on a tree.
    /// </summary>
    public class TaskProviderCollection : ProviderCollection<ItemTaskProvider>
    {
        private static readonly TaskProviderCollection SingletonInstance = new TaskProviderCollection();

        public static TaskProviderCollection Instance { get { return SingletonInstance; } }

        /// <summary>
        /// Providers of the tree (alias or node type alias) whose item provider exists and is not
        /// denied to the user, in collection order.
        /// </summary>
        public IEnumerable<ItemTaskProvider> GetAllowedProviders(int userId, string treeType, ExecutionContext ctx)
        {
            return GetProviders(ctx).Where(p => (p.TreeAlias == treeType || p.TreeNodeTypeAlias == treeType)
                && ItemProviderCollection.Instance.ContainsProvider(p.ItemProviderId)
                && !CourierSecurity.ValidateNegativeSetting(userId, CourierSecurity.BuildKey(p.ItemProviderId, UserProviderSettings.DenyUsage)));
        }

        /// <summary>
        /// The context-menu settings (deploy, update) the user holds on the tree's allowed providers.
        /// </summary>
        public IEnumerable<string> GetAllowedActions(int userId, string treeType)
        {
            using (var ctx = new ExecutionContext())
            {
                var names = new[] { UserProviderSettings.DeployThroughContextMenu, UserProviderSettings.UpdateThroughContextMenu };
                return GetAllowedProviders(userId, treeType, ctx)
                    .SelectMany(p => names.Where(n => CourierSecurity.ValidateSetting(userId, CourierSecurity.BuildKey(p.ItemProviderId, n))))
                    .ToList();
            }
        }
    }
}
