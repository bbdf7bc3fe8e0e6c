/*
 * Builds the Courier repository tree in the back office, one level per request. Render reads
 * repoparam and repofolder from the query string. With no repository given it lists every
 * configured repository, sorted by alias. Otherwise it lists that repository's revisions, then its
 * folders if the provider has any. Each expandable node's Source points back to tree.aspx with
 * those parameters, so expanding it calls Render one level deeper. Node Actions call the
 * openRepository and openTransfer functions that RenderJS emits, and the static path builders
 * produce comma-separated chains in the style of the node IDs Render assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbraco.Courier.Core.Storage;
using umbraco.cms.presentation.Trees;
using umbraco.BusinessLogic.Actions;
using umbraco.interfaces;
using Umbraco.Courier.Core.Licensing;
using Umbraco.Courier.Core.Common.Extensions;


namespace Umbraco.Courier.UI.Trees
{
    public class LoadRepositories : BaseTree
    {
        public LoadRepositories(string application) : base(application) { }

        public override void Render(ref XmlTree tree)
        {
            // When IsLight returns true the tree gets no children at all; CreateRootNode changes
            // the root's icons for the same case.
            if (InfralutionLicensing.IsLight())
            {
                return;
            }

            //Check if we're loading the root or not
            string requestedRepo = string.Empty, requestedFolder = string.Empty;
            // The context is disposed when Render ends, so the storage and providers are only used
            // inside this block.
            using (var context = new Core.ExecutionContext())
            {
                var storage = new RepositoryStorage(context);

                // If a parameter is absent its variable stays empty, and an empty requestedRepo
                // selects the root listing below.
                if (System.Web.HttpContext.Current.Request.QueryString.ToString().IndexOf("repoparam=") >= 0)
                {
                    requestedRepo = System.Web.HttpContext.Current.Request.QueryString.Get("repoparam");
                }

                if (System.Web.HttpContext.Current.Request.QueryString.ToString().IndexOf("repofolder=") >= 0)
                {
                    requestedFolder = System.Web.HttpContext.Current.Request.QueryString.Get("repofolder");
                }

                if (string.IsNullOrEmpty(requestedRepo))
                {
                    //Root, list all configured repositories
                    var repos = storage.GetAllAliases().OrderBy(f => f);
                    // Each alias is looked up again to get the display Name. NodeID holds the
                    // alias, which later comes back as repoparam when the node is expanded.
                    foreach (var c in repos.ToList())
                    {
                        var r = storage.GetByAlias(c);

                        var node = XmlTreeNode.Create(this);
                        node.NodeID = r.Alias;
                        node.Text = r.Name;
                        node.Icon = UIConfiguration.RepositoryTreeIcon;
                        // An empty second argument means the repository itself rather than a
                        // folder inside it.
                        node.Action = "javascript:openRepository('" + JsEscape(r.Alias) + "','')";
                        // In dialog mode no Source is set, so the node cannot be expanded through
                        // tree.aspx. The random Guid makes each generated URL unique.
                        if (!this.IsDialog)
                            node.Source = "tree.aspx?repoparam=" + r.Alias + "&app=" + this.m_app + "&treeType=" + System.Web.HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();
                        tree.Add(node);
                    }
                }
                else
                {
                    //Load the folders / revisions for the requested repository
                    var repo = storage.GetByAlias(requestedRepo);

                    //Render revisions first
                    var revisions = repo.Provider.GetAvailableRevisions();
                    // Revisions are leaf nodes and are added before the folders, so they appear
                    // first under the repository or folder.
                    foreach (var c in revisions)
                    {
                        var node = XmlTreeNode.Create(this);
                        // The ID packs three values with '|'. For example, revision r1 in
                        // repository live and folder a\b gives "r1|live|a\b".
                        node.NodeID = c + "|" + requestedRepo + "|" + requestedFolder;
                        node.Text = c;
                        node.Icon = UIConfiguration.RevisionTreeIcon;
                        node.Action = "javascript:openTransfer('" + JsEscape(c) + "','" + JsEscape(requestedRepo) + "','" + JsEscape(requestedFolder) + "')";
                        // The transfer menu is only attached when the user has the FetchRevisions
                        // setting. Otherwise the node keeps its default menu.
                        if (Umbraco.Courier.UI.Security.CourierSecurity.ValidateSetting(Security.UserSettings.FetchRevisions))
                        {
                            List<IAction> actions = new List<IAction>();
                            actions.Add(ActionTransferRevision.Instance);
                            node.Menu = actions;
                        }
                        node.HasChildren = false;
                        tree.Add(node);
                    }

                    if (repo.Provider.HasFolders)
                    {

                        //Render folders
                        var folders = repo.Provider.GetAvailableFolders(requestedFolder);
                        foreach (var c in folders)
                        {
                            var node = XmlTreeNode.Create(this);

                            node.NodeID = c + "|" + requestedRepo;
                            // Only the last backslash segment is shown, so "a\b\c" displays as
                            // "c". If splitting leaves nothing, LastOrDefault returns null and a
                            // fixed placeholder text is used.
                            node.Text = c.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "??????";
                            node.Icon = UIConfiguration.RepositoryTreeIcon;
                            node.Action = "javascript:openRepository('" + JsEscape(repo.Alias) + "','" + JsEscape(c) + "')";
                            // The folder's Source carries repofolder, so expanding it lists that
                            // folder's own revisions and subfolders.
                            if (!this.IsDialog)
                                node.Source = "tree.aspx?repoparam=" + repo.Alias + "&repofolder=" + c + "&app=" + this.m_app + "&treeType=" + System.Web.HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();
                            tree.Add(node);
                        }
                    }

                }
            }
        }

        //Returns a string escaped for use inside a JavaScript string literal
        private string JsEscape(string str)
        {
            // Quotes and backslashes are escaped so the value can sit inside the single-quoted
            // JavaScript literals used in node Actions. A folder "a\b" becomes "a\\b" in the
            // script.
            return System.Web.HttpUtility.JavaScriptStringEncode(str);
        }


        public override void RenderJS(ref StringBuilder Javascript)
        {
            // The page path is fixed into the script here. The repo and folder arguments are
            // appended to the URL at click time.
            Javascript.Append(@"function openRepository(repo, folder){");
            Javascript.Append(@"UmbClientMgr.contentFrame('" + UIConfiguration.RepositoryEditPage + "?repo=' + repo +'&folder=' + folder);");
            Javascript.Append(@"}");

            Javascript.Append(@"function openTransfer(revision, repo, folder){");
            Javascript.Append(@"UmbClientMgr.contentFrame('" + UIConfiguration.RemoteRevisionEditPage + "?revision=' + revision +'&repo=' + repo +'&folder=' + folder);");
            Javascript.Append(@"}");


        }

        /// <summary>
        /// Assigning a new list through ref discards whatever was passed in, leaving Refresh as the
        /// only allowed action.
        /// </summary>
        protected override void CreateAllowedActions(ref List<IAction> actions)
        {
            //Reset allowed actions (by default, it will add 'create' which we don't support via the tree)
            actions = new List<IAction>();
            actions.Add(ActionRefresh.Instance);
        }

        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = "icon-folder";
            rootNode.OpenIcon = "icon-folder";
            rootNode.NodeType = this.TreeAlias;
            rootNode.NodeID = "root_repositories";
            rootNode.Text = "Locations";
            rootNode.Action = "javascript:UmbClientMgr.contentFrame('" + UIConfiguration.RepositoriesViewPage + "');";
            // In this case the root keeps HasChildren true, even though Render adds nothing.
            if (Core.Licensing.InfralutionLicensing.IsLight())
            {
                rootNode.HasChildren = true;
                rootNode.Icon = "repository.gif";
                rootNode.OpenIcon = "repository.gif";
            }
        }

        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            actions.Add(ActionRefresh.Instance);
        }

        /// <summary>
        /// For revision "r1", folder "\a\b\" and repo "live" the result is
        /// "-1,root_repositories,live,a|live,a\b|live,r1|live|a\b". Only the last part uses the
        /// folder with its leading and trailing backslashes trimmed.
        /// </summary>
        public static string CreateRemoteRevisionPath(string revision, string folder, string repo)
        {
            return CreateRepositoryPath(folder,repo) + ",{0}|{1}|{2}".InvariantFormat(revision, repo, folder.Trim(new char[]{'\\'}));
        }

        public static string CreateRepositoryPath(string folder, string repo)
        {
            // -1 is the tree root, root_repositories is the ID CreateRootNode assigns, and the
            // repository alias follows.
            string path = "-1,root_repositories,{0}".InvariantFormat(repo);

            // An empty or whitespace folder yields the repository path alone.
            if (!string.IsNullOrWhiteSpace(folder))
            {
                var folders = folder.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var paths = new List<string>();
                // Each pass records the current prefix and then drops the last segment. "a\b\c"
                // with repo r gives "a\b\c|r", "a\b|r", "a|r", which Reverse turns into
                // shallowest-first order.
                while (folders.Count() > 0)
                {
                    var combined = string.Join("\\", folders);
                    paths.Add(combined + "|" + repo);
                    folders.RemoveAt(folders.Count() - 1);
                }
                paths.Reverse();
                path = path + "," + string.Join(",", paths);
            }
            return path;
        }

    }
}
