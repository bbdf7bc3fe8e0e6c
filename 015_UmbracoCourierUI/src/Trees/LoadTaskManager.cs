/*
 * Adds a single childless "Task manager" root node that opens the task manager view in the content
 * frame. Render and RenderJS emit nothing, and both action lists end up empty, so the node has no
 * context menu.
 */
using System.Text;
using System.Collections.Generic;
using umbraco.interfaces;
using umbraco.cms.presentation.Trees;
using umbraco.BusinessLogic.Actions;

namespace Umbraco.Courier.UI.Trees
{
    public class LoadTaskManager : BaseTree
    {
        public LoadTaskManager(string application) : base(application) { }

        public override void Render(ref XmlTree tree)
        {
        }

        public override void RenderJS(ref StringBuilder Javascript)
        {
        }

        protected override void CreateAllowedActions(ref List<IAction> actions)
        {
            // Replacing the list through ref drops any defaults. Root-node actions are emptied in
            // place with Clear instead.
            actions = new List<IAction>();
        }
        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = "icon-poll";
            rootNode.NodeType = TreeAlias;
            rootNode.NodeID = "root_taskmanager";
            rootNode.Text = "Task manager";
            rootNode.Action = "javascript:UmbClientMgr.contentFrame('" + UIConfiguration.TaskManagerView + "');";
            rootNode.HasChildren = false;

        }
        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            actions.Clear();
        }
    }
}
