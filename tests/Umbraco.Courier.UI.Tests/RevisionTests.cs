/*
 * Drives the Courier back-office revision and location trees on the shared "ui" collection
 * fixture. Each test first opens a request with UiSite.Request, then builds a task or tree object
 * and renders it into an XmlTree. The revision test creates a revision folder with its manifest,
 * finds the revision as a tree node, reads the node's menu and deletes the revision through the
 * node id. The encoding test round-trips a revision name through tree node ids, and the locations
 * test renders the one configured repository.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using umbraco.cms.presentation.Trees;
using Umbraco.Courier.UI.Tasks;
using Umbraco.Courier.UI.Trees;
using Xunit;

namespace Umbraco.Courier.UI.Tests
{
    [Collection("ui")]
    public class RevisionTests
    {
        private readonly UiSite _site;
        public RevisionTests(UiSite site) { _site = site; }

        /// <summary>
        /// Fills a fresh XmlTree through the tree's by-ref Render call, so each call gives its own
        /// snapshot; rendering again after a change shows the new state.
        /// </summary>
        private static XmlTree Render(BaseTree tree)
        {
            var nodes = new XmlTree();
            tree.Render(ref nodes);
            return nodes;
        }

        [Fact]
        public void New_creates_the_revision_the_tree_lists_and_delete_on_its_node_removes_it()
        {
            // The request has to exist before the task and tree run, so they run inside a
            // back-office request signed in as the administrator.
            UiSite.Request("/umbraco/tree.aspx?app=courier&treeType=revisions");
            var create = new RevisionTasks { Alias = "spring release", ParentID = 0, UserId = 0 };
            Assert.True(create.Save());
            Assert.Equal("/umbraco/plugins/courier/pages/editlocalrevision.aspx?revision=spring release", create.ReturnUrl);
            Assert.True(File.Exists(Path.Combine(_site.Revisions, "spring release", "manifest.xml")));

            var tree = new LoadRevisions("courier") { TreeAlias = "revisions" };
            Assert.Equal("init", tree.RootNode.NodeID);
            // Single fails if the name is listed zero times or more than once, so this also checks
            // that saving added exactly one node.
            var node = Render(tree).Nodes.Single(n => n.Text == "spring release");
            Assert.Equal("javascript:openRevision('spring release')", node.Action);
            // the admin may transfer (a location exists) and delete
            Assert.Equal(new[] { "transferCourierRevision", "delete" }, node.Menu.Take(2).Select(a => a.Alias));

            // the host's delete passes the node id
            Assert.True(new RevisionTasks { Alias = node.NodeID }.Delete());
            // Delete removes the whole revision folder, not only manifest.xml, and the next render
            // must no longer list the revision.
            Assert.False(Directory.Exists(Path.Combine(_site.Revisions, "spring release")));
            Assert.DoesNotContain(Render(tree).Nodes, n => n.Text == "spring release");
        }

        [Fact]
        public void Node_ids_of_revision_names_survive_urls_scripts_and_tree_paths()
        {
            var id = CompatibilityHelper.EncodeTreeNodeId("a b,c'é");
            Assert.Matches("^ENC_[0-9a-f]+$", id);
            Assert.Equal("a b,c'é", CompatibilityHelper.DecodeTreeNodeId(id));
            // the transfer dialog gets the id without the prefix (enc=1)
            Assert.Equal("a b,c'é", CompatibilityHelper.DecodeTreeNodeId(id.Substring(4)));
        }

        [Fact]
        public void The_locations_tree_lists_the_configured_locations()
        {
            UiSite.Request("/umbraco/tree.aspx?app=courier&treeType=repositories");
            var tree = new LoadRepositories("courier") { TreeAlias = "repositories" };
            var node = Render(tree).Nodes.Single();
            Assert.Equal("env2", node.NodeID);
            Assert.Equal("Second environment", node.Text);
            Assert.Equal("javascript:openRepository('env2','')", node.Action);
            Assert.StartsWith("tree.aspx?repoparam=env2&app=courier&treeType=repositories", node.Source);
        }
    }
}
