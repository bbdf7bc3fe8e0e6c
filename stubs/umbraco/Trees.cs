// Stand-in for the CMS host's back office: the legacy tree API (umbraco.cms.presentation.Trees) that the parts'
// trees derive from, and the tree menu event of the v7 trees (Umbraco.Web.Trees, Umbraco.Web.Models.Trees).
// Not the host itself; only the members the parts call. umbraco/tree.aspx renders the trees (TreePage).
using System;
using System.Collections.Generic;
using System.Net.Http.Formatting;
using System.Text;
using umbraco.BusinessLogic.Actions;
using umbraco.interfaces;

namespace umbraco.cms.presentation.Trees
{
    /// <summary>A back-office tree: its root node, its child nodes per request and their menus.</summary>
    public abstract class BaseTree
    {
        public const string FolderIcon = "icon-folder";
        public const string FolderIconOpen = "icon-folder";

        protected string m_app;

        protected BaseTree(string application) { m_app = application; }

        public string app { get { return m_app; } }
        public string TreeAlias { get; set; }
        /// <summary>The title trees.config gives the tree: the root node's text unless CreateRootNode sets one.</summary>
        public string Title { get; set; }
        public bool IsDialog { get; set; }
        public string FunctionToCall { get; set; }

        public abstract void Render(ref XmlTree tree);
        public abstract void RenderJS(ref StringBuilder Javascript);
        protected abstract void CreateRootNode(ref XmlTreeNode rootNode);

        /// <summary>The default node menu: Delete (the node type's delete task), Refresh.</summary>
        protected virtual void CreateAllowedActions(ref List<IAction> actions)
        {
            actions.Add(ActionDelete.Instance);
            actions.Add(ContextMenuSeperator.Instance);
            actions.Add(ActionRefresh.Instance);
        }

        /// <summary>The default root menu: New (the create dialog), Refresh.</summary>
        protected virtual void CreateRootNodeActions(ref List<IAction> actions)
        {
            actions.Add(ActionNew.Instance);
            actions.Add(ContextMenuSeperator.Instance);
            actions.Add(ActionRefresh.Instance);
        }

        /// <summary>The menu of a node made by XmlTreeNode.Create.</summary>
        public List<IAction> AllowedActions
        {
            get { var actions = new List<IAction>(); CreateAllowedActions(ref actions); return actions; }
        }

        /// <summary>The root node: its children come from this tree's own tree.aspx URL.</summary>
        public XmlTreeNode RootNode
        {
            get
            {
                var node = new XmlTreeNode
                {
                    NodeID = "-1", Text = Title ?? TreeAlias, NodeType = TreeAlias, Icon = FolderIcon, OpenIcon = FolderIconOpen,
                    Source = "tree.aspx?app=" + m_app + "&treeType=" + TreeAlias + (IsDialog ? "&isDialog=true" : "")
                        + (string.IsNullOrEmpty(FunctionToCall) ? "" : "&functionToCall=" + FunctionToCall),
                };
                var actions = new List<IAction>();
                CreateRootNodeActions(ref actions);
                node.Menu = actions;
                CreateRootNode(ref node);
                return node;
            }
        }

        public static event NodeRenderEventHandler BeforeNodeRender;
        public static event NodeRenderEventHandler AfterNodeRender;

        protected void OnBeforeNodeRender(ref XmlTree sender, ref XmlTreeNode node, EventArgs e)
        {
            if (BeforeNodeRender != null) BeforeNodeRender(ref sender, ref node, e);
        }

        protected void OnAfterNodeRender(ref XmlTree sender, ref XmlTreeNode node, EventArgs e)
        {
            if (AfterNodeRender != null) AfterNodeRender(ref sender, ref node, e);
        }
    }

    public delegate void NodeRenderEventHandler(ref XmlTree sender, ref XmlTreeNode node, EventArgs e);

    /// <summary>The nodes one tree request returns.</summary>
    public class XmlTree
    {
        public readonly List<XmlTreeNode> Nodes = new List<XmlTreeNode>();
        public void Add(XmlTreeNode node) { Nodes.Add(node); }
    }

    /// <summary>A tree node: id, text, icons, the script its click runs, the URL of its children, its menu.</summary>
    public class XmlTreeNode
    {
        private bool? _hasChildren;

        public string NodeID { get; set; }
        public string Text { get; set; }
        public string Action { get; set; }
        public string Icon { get; set; }
        public string OpenIcon { get; set; }
        public string NodeType { get; set; }
        public string Source { get; set; }
        /// <summary>Set, or else whether the node has a children URL.</summary>
        public bool HasChildren
        {
            get { return _hasChildren ?? !string.IsNullOrEmpty(Source); }
            set { _hasChildren = value; }
        }
        /// <summary>The node's menu; null = none.</summary>
        public List<IAction> Menu { get; set; }
        public bool NotPublished { get; private set; }

        /// <summary>Shows the node greyed out.</summary>
        public void DimNode() { NotPublished = true; }

        /// <summary>A node of the tree: its type is the tree's alias, its menu the tree's node menu.</summary>
        public static XmlTreeNode Create(BaseTree tree)
        {
            return new XmlTreeNode { NodeType = tree.TreeAlias, Menu = tree.AllowedActions };
        }
    }
}

namespace Umbraco.Web.Trees
{
    public delegate void TypedEventHandler<TSender, TEventArgs>(TSender sender, TEventArgs e);

    /// <summary>The tree a node menu is built for; MenuRendering lets the parts add their entries.</summary>
    public class TreeControllerBase
    {
        public TreeControllerBase(string treeAlias) { TreeAlias = treeAlias; }

        public string TreeAlias { get; private set; }
        public UmbracoContext UmbracoContext { get { return UmbracoContext.Current; } }

        public static event TypedEventHandler<TreeControllerBase, MenuRenderingEventArgs> MenuRendering;

        /// <summary>Raises MenuRendering for the menu of a node.</summary>
        public void OnMenuRendering(MenuRenderingEventArgs e)
        {
            if (MenuRendering != null) MenuRendering(this, e);
        }
    }

    public class MenuRenderingEventArgs : EventArgs
    {
        public MenuRenderingEventArgs(string nodeId, Models.Trees.MenuItemCollection menu, FormDataCollection queryStrings)
        {
            NodeId = nodeId;
            Menu = menu;
            QueryStrings = queryStrings;
        }

        public string NodeId { get; private set; }
        public Models.Trees.MenuItemCollection Menu { get; private set; }
        public FormDataCollection QueryStrings { get; private set; }
    }
}

namespace Umbraco.Web.Models.Trees
{
    /// <summary>A menu entry of a v7 tree.</summary>
    public class MenuItem
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool SeperatorBefore { get; set; }
        /// <summary>The dialog the entry opens (URL relative to /umbraco/) and its title.</summary>
        public string DialogUrl { get; private set; }
        public string DialogTitle { get; private set; }

        public void LaunchDialogUrl(string url, string dialogTitle)
        {
            DialogUrl = url;
            DialogTitle = dialogTitle;
        }
    }

    public class MenuItemCollection
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
    }
}
