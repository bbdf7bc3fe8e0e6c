using System;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using umbraco.interfaces;
using umbraco.presentation.create;
using Umbraco.Web.BackOffice;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Trees;
using Xunit;

namespace umbraco.Tests
{
    /// <summary>A create/delete task that ui.xml names in the tests ("umbraco.Tests" + "." + "TestTask").</summary>
    public class TestTask : ITaskReturnUrl
    {
        public static TestTask Last;
        public int ParentID { get; set; }
        public int TypeID { get; set; }
        public int UserId { get; set; }
        public string Alias { get; set; }
        public string ReturnUrl { get; private set; }
        public string Ran { get; private set; }
        public bool Save() { Last = this; Ran = "save"; ReturnUrl = "edit.aspx?name=" + Alias; return true; }
        public bool Delete() { Last = this; Ran = "delete"; return true; }
    }

    public class BackOfficeTests : IClassFixture<HostFixture>, IDisposable
    {
        private readonly string _scripts = IO.IOHelper.MapPath("~/scripts");

        public BackOfficeTests()
        {
            Directory.CreateDirectory(Path.Combine(_scripts, "js"));
            File.WriteAllText(Path.Combine(_scripts, "js", "app.js"), "");
            File.WriteAllText(Path.Combine(_scripts, "main.js"), "");
            Directory.CreateDirectory(IO.IOHelper.MapPath("~/umbraco/config/create"));
            File.WriteAllText(IO.IOHelper.MapPath("~/umbraco/config/create/ui.xml"),
                "<createUI><nodeType alias=\"things\"><usercontrol>/create/simple.ascx</usercontrol><tasks>" +
                "<create assembly=\"umbraco.Tests\" type=\"TestTask\" /><delete assembly=\"umbraco.Tests\" type=\"TestTask\" /></tasks></nodeType></createUI>");
        }

        public void Dispose()
        {
            Directory.Delete(_scripts, true);
            HttpContext.Current = null;
        }

        private static JObject RenderTree(string alias, string query, bool root)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/umbraco/tree.aspx", query), new HttpResponse(new StringWriter()));
            var entry = Registry.Trees("settings").Single(t => (string)t.Attribute("alias") == alias);
            return JObject.FromObject(TreePage.Render(Registry.CreateTree(entry), root));
        }

        [Fact]
        public void TreeFromTreesConfigRendersItsRootChildrenAndMenus()
        {
            var root = RenderTree("scripts", "app=settings&treeType=scripts&rootNode=true", true)["root"];
            Assert.Equal("Scripts", (string)root["text"]);
            Assert.Equal("tree.aspx?app=settings&treeType=scripts", (string)root["source"]);
            // No ui.xml node type "scripts": the root has no New, the nodes no Delete; Refresh is labelled from en.xml.
            Assert.Equal(new[] { "Reload nodes" }, root["menu"].Where(m => m["label"] != null).Select(m => (string)m["label"]));

            var nodes = RenderTree("scripts", "app=settings&treeType=scripts", false)["nodes"];
            Assert.Equal(new[] { "js", "main.js" }, nodes.Select(n => (string)n["id"]));
            Assert.Equal("scriptsFolder", (string)nodes[0]["nodeType"]);
            Assert.Null((string)nodes[1]["source"]);
            Assert.DoesNotContain(nodes[1]["menu"], m => (string)m["alias"] == "delete");

            var children = RenderTree("scripts", "app=settings&treeType=scripts&folder=js", false)["nodes"];
            Assert.Equal(new[] { "js/app.js" }, children.Select(n => (string)n["id"]));
        }

        [Fact]
        public void MenuRenderingHandlerAddsItsItemBelowTheRootOnly()
        {
            TypedEventHandler<TreeControllerBase, MenuRenderingEventArgs> handler = (sender, e) =>
            {
                var item = new MenuItem { Name = "Deploy", SeperatorBefore = true };
                item.LaunchDialogUrl("dialogs/deploy.aspx?id=" + e.NodeId + "&tree=" + sender.TreeAlias + "&type=" + e.QueryStrings.Get("TreeType"), "Deploy");
                e.Menu.Items.Add(item);
            };
            TreeControllerBase.MenuRendering += handler;
            try
            {
                var file = RenderTree("scripts", "app=settings&treeType=scripts", false)["nodes"].Single(n => (string)n["id"] == "main.js");
                var item = file["menu"].Single(m => (string)m["label"] == "Deploy");
                Assert.Equal("dialogs/deploy.aspx?id=main.js&tree=scripts&type=scripts", (string)item["dialog"]);
                Assert.DoesNotContain(RenderTree("scripts", "rootNode=true", true)["root"]["menu"], m => (string)m["label"] == "Deploy");
            }
            finally { TreeControllerBase.MenuRendering -= handler; }
        }

        [Fact]
        public void CreateRunsTheUiXmlTaskAndReturnsItsUrl()
        {
            Assert.Equal("edit.aspx?name=First", dialogHandler_temp.Create("things", 12, "First"));
            Assert.Equal("save", TestTask.Last.Ran);
            Assert.Equal(12, TestTask.Last.ParentID);
            Assert.Equal(0, TestTask.Last.UserId);
        }

        [Fact]
        public void DeleteRunsTheDeleteTaskWithTheNodeIdAsAlias()
        {
            dialogHandler_temp.Delete("things", "ENC_6162");
            Assert.Equal("delete", TestTask.Last.Ran);
            Assert.Equal("ENC_6162", TestTask.Last.Alias);
        }
    }
}
