/*
 * Builds a back-office tree that lists users, and each node opens the Courier security page for
 * that user. Render adds the nodes, RenderJS emits the openCourierSecurity function that their
 * actions call, and the root node offers only a refresh action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using umbraco.cms.presentation.Trees;
using umbraco.BusinessLogic.Actions;
using umbraco.interfaces;

namespace Umbraco.Courier.UI.Trees
{
    public class LoadCourierSecurity : umbraco.cms.presentation.Trees.BaseTree
    {

        public LoadCourierSecurity(string application) : base(application) { }

        public override void Render(ref XmlTree tree)
        {
            //Load all
            foreach (var user in umbraco.BusinessLogic.User.getAll())
            {
                // Users with an id of 0 or below, and disabled users, are left out of the tree.
                if (user.Id > 0 && !user.Disabled)
                {
                    var node = XmlTreeNode.Create(this);
                    node.NodeID = user.Id.ToString();
                    node.Text = user.Name;
                    // The node action calls the function that RenderJS emits, so the two names
                    // must stay the same.
                    node.Action = "javascript:openCourierSecurity('" + user.Id.ToString() + "');";
                    node.Icon = "icon-user-female";
                    tree.Add(node);
                }
            }
        }

        public override void RenderJS(ref StringBuilder Javascript)
        {
            Javascript.Append("function openCourierSecurity(userid){");

            // Loads the security page into the content frame, passing the user id as the userid
            // query value.
            Javascript.Append("UmbClientMgr.contentFrame('" + UIConfiguration.CourierSecurityPage + "?userid=' + userid);");

            Javascript.Append("}");
        }

        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = "icon-folder"; ;
            rootNode.OpenIcon = "icon-folder";
            rootNode.NodeType = TreeAlias;
            rootNode.NodeID = "init";
        }

        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            // The default root actions are cleared so that refresh is the only one left.
            actions.Clear();
            actions.Add(ActionRefresh.Instance);
        }

       
    }
}
