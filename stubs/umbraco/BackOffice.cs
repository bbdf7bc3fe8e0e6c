// Stand-in for the CMS host's back office (v7 era, legacy WebForms shell): the start page with the sections
// that config/applications.config registers and the user holds, the trees config/trees.config registers for the
// chosen section, the content frame "right", the modal frame and the section's dashboard (config/dashboard.config).
// Its client script is umbraco/js/umbracoClient.js. Sign-in is not rebuilt: the user is the fixed administrator (id 0).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using umbraco.cms.presentation.Trees;

namespace Umbraco.Web.BackOffice
{
    /// <summary>The page behind /umbraco/umbraco.aspx.</summary>
    public class ShellPage : Page
    {
        protected override void Render(HtmlTextWriter writer)
        {
            var apps = umbraco.BusinessLogic.User.GetCurrent().Applications.Select(a => a.alias).ToList();
            var sections = Registry.Load("~/config/applications.config", "add")
                .Where(a => apps.Contains((string)a.Attribute("alias")))
                .OrderBy(a => (int?)a.Attribute("sortOrder") ?? 0).ToList();
            var app = Request.QueryString["app"] ?? sections.Select(a => (string)a.Attribute("alias")).FirstOrDefault();
            var trees = Registry.Trees(app).ToList();
            var js = new StringBuilder();
            foreach (var tree in trees)
            {
                var instance = Registry.CreateTree(tree);
                if (instance != null) instance.RenderJS(ref js);
            }
            var dashboard = Registry.Load("~/config/dashboard.config", "section").Any(s => s.Descendants("area").Any(a => a.Value == app));

            var html = new XElement("html",
                new XElement("head", new XElement("title", "Back office"),
                    new XElement("script", new XAttribute("src", "lib/jquery/jquery.min.js"), ""),
                    new XElement("script", new XAttribute("src", "js/umbracoClient.js"), ""),
                    new XElement("script", "//trees")),
                new XElement("body",
                    new XElement("ul", new XAttribute("id", "sections"), sections.Select(a =>
                        new XElement("li", new XElement("a", new XAttribute("href", "umbraco.aspx?app=" + (string)a.Attribute("alias")),
                            new XAttribute("class", (string)a.Attribute("alias") == app ? "current" : ""),
                            umbraco.ui.Text("sections", (string)a.Attribute("alias")) ?? (string)a.Attribute("name") ?? (string)a.Attribute("alias"))))),
                    new XElement("div", new XAttribute("id", "speechbubble"), ""),
                    new XElement("div", new XAttribute("id", "trees"), new XAttribute("data-app", app ?? ""), trees.Select(t =>
                        new XElement("ul", new XAttribute("class", "tree"), new XAttribute("data-alias", (string)t.Attribute("alias")), ""))),
                    new XElement("iframe", new XAttribute("name", "right"), new XAttribute("id", "right"),
                        new XAttribute("src", dashboard ? "dashboard/dashboard.aspx?app=" + app : "about:blank"), ""),
                    new XElement("div", new XAttribute("id", "modal"), new XAttribute("style", "display:none"),
                        new XElement("div", new XElement("span", new XAttribute("id", "modalTitle"), ""),
                            new XElement("a", new XAttribute("href", "#"), new XAttribute("onclick", "UmbClientMgr.closeModalWindow(); return false;"), "close")),
                        new XElement("iframe", new XAttribute("name", "modalFrame"), new XAttribute("id", "modalFrame"), "")),
                    new XElement("ul", new XAttribute("id", "menu"), new XAttribute("style", "display:none"), "")));
            writer.Write("<!DOCTYPE html>\n" + html.ToString().Replace("//trees", js.ToString()));
        }
    }

    /// <summary>The host's registries: trees.config, dashboard.config, create/ui.xml.</summary>
    public static class Registry
    {
        public static XElement[] Load(string virtualPath, string element)
        {
            var path = umbraco.IO.IOHelper.MapPath(virtualPath);
            return System.IO.File.Exists(path) ? XDocument.Load(path).Root.Elements(element).ToArray() : new XElement[0];
        }

        /// <summary>The trees of a section that start with it, in their order.</summary>
        public static IEnumerable<XElement> Trees(string app)
        {
            return Load("~/config/trees.config", "add")
                .Where(t => (string)t.Attribute("application") == app && (string)t.Attribute("initialize") != "false")
                .OrderBy(t => (int?)t.Attribute("sortOrder") ?? 0);
        }

        /// <summary>The tree class of the trees.config entry (its type "Namespace.Class, Assembly"), made with the
        /// entry's section and alias and the request's dialog settings.</summary>
        public static BaseTree CreateTree(XElement entry)
        {
            var type = Type.GetType((string)entry.Attribute("type"), false);
            if (type == null) return null;
            var tree = (BaseTree)Activator.CreateInstance(type, (string)entry.Attribute("application"));
            tree.TreeAlias = (string)entry.Attribute("alias");
            tree.Title = (string)entry.Attribute("title");
            var request = HttpContext.Current?.Request;
            if (request != null)
            {
                tree.IsDialog = request.QueryString["isDialog"] == "true";
                tree.FunctionToCall = request.QueryString["functionToCall"];
            }
            return tree;
        }

        /// <summary>The ui.xml entry of a tree node type, or null.</summary>
        public static XElement NodeType(string nodeType)
        {
            return Load("~/umbraco/config/create/ui.xml", "nodeType").FirstOrDefault(n => (string)n.Attribute("alias") == nodeType);
        }

        /// <summary>A new instance of the node type's create or delete task (type = assembly + "." + type).</summary>
        public static umbraco.interfaces.ITask Task(string nodeType, string kind)
        {
            var task = NodeType(nodeType)?.Element("tasks")?.Element(kind);
            if (task == null) return null;
            var assembly = (string)task.Attribute("assembly");
            return (umbraco.interfaces.ITask)Activator.CreateInstance(Type.GetType(assembly + "." + (string)task.Attribute("type") + ", " + assembly, true));
        }
    }

    /// <summary>The page behind /umbraco/dashboard/dashboard.aspx?app= (a folder below the shell, so a dashboard's "../#/section/framed/url" reaches the shell): the tabs of the dashboard.config sections whose area
    /// is the section, each tab's controls loaded.</summary>
    public class DashboardPage : umbraco.BasePages.UmbracoEnsuredPage
    {
        protected PlaceHolder dashboard;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var app = Request.QueryString["app"];
            foreach (var section in Registry.Load("~/config/dashboard.config", "section").Where(s => s.Descendants("area").Any(a => a.Value == app)))
                foreach (var tab in section.Elements("tab"))
                {
                    dashboard.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode((string)tab.Attribute("caption")) + "</h2>"));
                    foreach (var control in tab.Elements("control"))
                        dashboard.Controls.Add(LoadControl((control.Value.Trim().StartsWith("/") ? "~" : "") + control.Value.Trim()));
                }
        }
    }
}
