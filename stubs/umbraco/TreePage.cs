// Stand-in for the CMS host's back office: the tree endpoint /umbraco/tree.aspx, the create dialog
// /umbraco/create.aspx with the host's own /umbraco/create/simple.ascx, the create/delete task runner
// (umbraco.presentation.create.dialogHandler_temp) and the host's scripts tree. Not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using umbraco.BusinessLogic.Actions;
using umbraco.cms.presentation.Trees;
using umbraco.interfaces;
using Umbraco.Web.BackOffice;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Trees;

namespace Umbraco.Web.BackOffice
{
    /// <summary>/umbraco/tree.aspx?app=&amp;treeType=&amp;...: the tree's child nodes for the request's own keys (the
    /// tree reads them), or with rootNode=true its root node, as JSON with each node's menu. A POST with
    /// delete=&lt;node id&gt;&amp;nodeType= runs the node type's delete task.</summary>
    public class TreePage : Page
    {
        protected override void Render(HtmlTextWriter writer)
        {
            Response.ContentType = "application/json";
            if (Request.HttpMethod == "POST" && Request.Form["delete"] != null)
            {
                umbraco.presentation.create.dialogHandler_temp.Delete(Request.Form["nodeType"], Request.Form["delete"]);
                writer.Write("{\"deleted\":true}");
                return;
            }
            var entry = Registry.Load("~/config/trees.config", "add").First(t => (string)t.Attribute("alias") == Request.QueryString["treeType"]);
            writer.Write(JsonConvert.SerializeObject(Render(Registry.CreateTree(entry), Request.QueryString["rootNode"] == "true")));
        }

        /// <summary>The root node, or the child nodes the tree renders for this request; with the scripts their
        /// menu actions need.</summary>
        public static object Render(BaseTree tree, bool rootNode)
        {
            var scripts = new List<string>();
            if (rootNode) return new { root = Node(tree, tree.RootNode, true, scripts), scripts };
            var xmlTree = new XmlTree();
            tree.Render(ref xmlTree);
            return new { nodes = xmlTree.Nodes.Select(n => Node(tree, n, false, scripts)).ToList(), scripts };
        }

        private static object Node(BaseTree tree, XmlTreeNode node, bool root, List<string> scripts)
        {
            return new
            {
                id = node.NodeID, text = node.Text, icon = node.Icon, openIcon = node.OpenIcon, action = node.Action,
                nodeType = node.NodeType, source = node.HasChildren ? node.Source : null, dimmed = node.NotPublished,
                menu = Menu(tree, node, root, scripts),
            };
        }

        /// <summary>The node's actions (labels from lang area "actions"; New and Delete only where ui.xml has the
        /// node type's dialog or task), then, below the root, the items MenuRendering handlers add.</summary>
        private static List<object> Menu(BaseTree tree, XmlTreeNode node, bool root, List<string> scripts)
        {
            var menu = new List<object>();
            foreach (var action in node.Menu ?? new List<IAction>())
            {
                if (action is ContextMenuSeperator) { menu.Add(new { separator = true }); continue; }
                if (action is ActionNew && Registry.NodeType(node.NodeType) == null) continue;
                if (action is ActionDelete && Registry.NodeType(node.NodeType)?.Element("tasks")?.Element("delete") == null) continue;
                if (!string.IsNullOrEmpty(action.JsSource) && !scripts.Contains(action.JsSource)) scripts.Add(action.JsSource);
                menu.Add(new { alias = action.Alias, label = umbraco.ui.Text("actions", action.Alias) ?? action.Alias, icon = action.Icon, letter = action.Letter.ToString(), js = action.JsFunctionName });
            }
            if (root) return menu;
            var items = new Umbraco.Web.Models.Trees.MenuItemCollection();
            var query = HttpContext.Current.Request.QueryString;
            var keys = query.AllKeys.Where(k => k != null && !k.Equals("treeType", StringComparison.OrdinalIgnoreCase)).Select(k => new KeyValuePair<string, string>(k, query[k]));
            new TreeControllerBase(tree.TreeAlias).OnMenuRendering(new MenuRenderingEventArgs(node.NodeID, items,
                new FormDataCollection(keys.Concat(new[] { new KeyValuePair<string, string>("TreeType", tree.TreeAlias) }))));
            foreach (var item in items.Items)
            {
                if (item.SeperatorBefore) menu.Add(new { separator = true });
                menu.Add(new { alias = item.Name, label = item.Name, icon = item.Icon, dialog = item.DialogUrl, title = item.DialogTitle });
            }
            return menu;
        }
    }

    /// <summary>/umbraco/create.aspx?nodeType=&amp;nodeId=: the create dialog ui.xml names for the node type.</summary>
    public class CreatePage : umbraco.BasePages.UmbracoEnsuredPage
    {
        protected PlaceHolder UI;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var nodeType = Registry.NodeType(Request.QueryString["nodeType"]);
            UI.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode((string)nodeType.Element("header")) + "</h2>"));
            UI.Controls.Add(LoadControl(umbraco.IO.SystemDirectories.Umbraco + nodeType.Element("usercontrol").Value.Trim()));
        }
    }
}

namespace umbraco.cms.presentation.create.controls
{
    /// <summary>The host's create dialog /umbraco/create/simple.ascx: a name and OK.</summary>
    public class simple : UserControl
    {
        protected TextBox rename;

        protected void sbmt_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;
            int nodeId;
            int.TryParse(helper.Request("nodeId"), out nodeId);
            var url = HttpUtility.JavaScriptStringEncode(umbraco.presentation.create.dialogHandler_temp.Create(helper.Request("nodeType"), nodeId, rename.Text) ?? "");
            Page.ClientScript.RegisterStartupScript(GetType(), "refresh", (url.Length > 0 ? "UmbClientMgr.contentFrame('" + url + "'); " : "") + "UmbClientMgr.closeModalWindow('');", true);
        }
    }
}

namespace umbraco.presentation.create
{
    /// <summary>Runs the create and delete tasks that ui.xml names for a tree node type.</summary>
    public static class dialogHandler_temp
    {
        /// <summary>Runs the create task (Alias = the name, ParentID = the node id) and returns its ReturnUrl
        /// (relative to /umbraco/), or null.</summary>
        public static string Create(string nodeType, int nodeId, string text)
        {
            var task = Registry.Task(nodeType, "create");
            task.Alias = text;
            task.ParentID = nodeId;
            task.TypeID = 0;
            task.UserId = BusinessLogic.User.GetCurrent().Id;
            task.Save();
            return (task as ITaskReturnUrl)?.ReturnUrl;
        }

        /// <summary>Runs the delete task with Alias = the node id (and ParentID = the id when it is a number).</summary>
        public static void Delete(string nodeType, string nodeId)
        {
            var task = Registry.Task(nodeType, "delete");
            int id;
            if (int.TryParse(nodeId, out id)) task.ParentID = id;
            task.Alias = nodeId;
            task.UserId = BusinessLogic.User.GetCurrent().Id;
            task.Delete();
        }
    }
}

namespace umbraco
{
    /// <summary>The host's scripts tree: the folders (node type scriptsFolder) and files under ~/scripts; node
    /// ids are paths relative to it.</summary>
    public class loadScripts : BaseTree
    {
        public loadScripts(string application) : base(application) { }

        protected override void CreateRootNode(ref XmlTreeNode rootNode) { }

        public override void RenderJS(ref System.Text.StringBuilder Javascript) { }

        public override void Render(ref XmlTree tree)
        {
            var folder = HttpContext.Current.Request.QueryString["folder"] ?? "";
            var path = IO.IOHelper.MapPath("~/scripts/" + folder);
            if (!Directory.Exists(path)) return;
            foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d))
            {
                var node = XmlTreeNode.Create(this);
                node.NodeID = (folder.Length > 0 ? folder + "/" : "") + Path.GetFileName(dir);
                node.Text = Path.GetFileName(dir);
                node.NodeType = "scriptsFolder";
                node.Icon = FolderIcon;
                node.Source = "tree.aspx?app=" + m_app + "&treeType=" + TreeAlias + "&folder=" + HttpUtility.UrlEncode(node.NodeID);
                tree.Add(node);
            }
            foreach (var file in Directory.GetFiles(path).OrderBy(f => f))
            {
                var node = XmlTreeNode.Create(this);
                node.NodeID = (folder.Length > 0 ? folder + "/" : "") + Path.GetFileName(file);
                node.Text = Path.GetFileName(file);
                node.Icon = "icon-script";
                tree.Add(node);
            }
        }
    }
}
