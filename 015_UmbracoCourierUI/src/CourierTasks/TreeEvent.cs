using System.Linq;
using Umbraco.Core;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi;
using umbraco.cms.presentation.Trees;


namespace Umbraco.Courier.UI.CourierTasks
{
    /// <summary>
    /// Hooks into application startup so the deploy entry is added to every tree context menu
    /// rendered afterwards.
    /// </summary>
    public class TreeEvent :ApplicationEventHandler
    {
        protected override void ApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            // Subscribed once at startup; the handler runs for every menu request, so keep it
            // cheap and free of side effects on other menus.
            Umbraco.Web.Trees.TreeControllerBase.MenuRendering += TreeControllerBase_MenuRendering;
        }

        void TreeControllerBase_MenuRendering(TreeControllerBase sender, MenuRenderingEventArgs e)
        {
            //fist try to get the tree alias from the controller itself, this is the new way since it depends on the actual controller type
            string treeType = sender.TreeAlias;
            var nodeId = e.NodeId;

            //if treetype is empty try to fetch from query strings, this is how v7 did it previously. 
            // This method of fetching applies to the legacy trees only.
            if (string.IsNullOrEmpty(treeType))
            {
                //This query string does not exist when using new trees.
                string queryTreeType = e.QueryStrings.Get("TreeType");
                treeType = queryTreeType;
            }

            // The root node ("-1") never gets a deploy entry, and without a tree alias no task
            // provider can be looked up.
            if (!string.IsNullOrEmpty(treeType) && nodeId != "-1")
            {
                var userId = sender.UmbracoContext.Security.GetUserId();

                using (var ctx = new Umbraco.Courier.Core.ExecutionContext())
                {
                    //we already know the treetype will have an active tasks so we need to check for permissions first
                    var actions = TaskProviderCollection
                        .Instance.GetAllowedActions(userId, treeType).ToArray();

                    // Providers are only queried when the user has at least one allowed action for
                    // this tree type, which skips the heavier provider lookup otherwise.
                    if (actions.Length > 0)
                    {
                        var provider = TaskProviderCollection
                            .Instance.GetAllowedProviders(userId, treeType, ctx).ToArray();
                        if (provider.Length > 0)
                        {
                            // Only the first allowed provider is used; when several match, the
                            // order returned by the collection decides which one deploys.
                            var itemProvider = provider[0];

                            //check if the context string has been set, if it has then we can set the shortcut
                            // so that users can use ctrl+shift+d to launch deploy
                            string contextString = itemProvider.GetItemIdentifier(e.NodeId);
                            // A blank identifier means the provider cannot address this node, so
                            // no menu item is added rather than a dialog with an empty itemid.
                            if (!string.IsNullOrWhiteSpace(contextString))
                            {
                                var item = new MenuItem { Name = "Courier", Icon = UIConfiguration.RevisionExtractContextMenuIcon, SeperatorBefore = true, };
                                // The identifier is passed URL-encoded as both itemid and itemname.
                                item.LaunchDialogUrl(
                                    "plugins/courier/dialogs/transferItem.aspx?providerguid=" + itemProvider.ItemProviderId + "&itemid=" + System.Web.HttpUtility.UrlEncode(contextString) + "&itemname=" + System.Web.HttpUtility.UrlEncode(contextString),
                                    "Deploy");

                                e.Menu.Items.Add(item);
                            }
                        }
                    }
                }


            }
        }
   }
}
