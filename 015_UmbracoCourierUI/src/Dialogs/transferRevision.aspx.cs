/*
 * Starts a revision transfer as a background task and then sends the browser to the task manager
 * view. OnInit reads the revision from the query string, decoding it when enc=1, and hides the
 * folder panel when no folder parameter is given. On the first request, Page_Load does one of two
 * things: without a repo parameter it fills the destination dropdown with repositories and their
 * folders, and with one it switches the page to fetch mode. inittransfer then takes the same two
 * paths. Without repo it pushes the revision from the default repository to the chosen one, and
 * with repo it pulls from that repository into the default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Tasks;

namespace Umbraco.Courier.UI.Dialogs
{
    using umbraco.BasePages;

    public class transferRevision : UmbracoEnsuredPage
    {
        /// <summary>
        /// Handles the Init event of the transfer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void inittransfer(object sender, EventArgs e)
        {
            var context = new ExecutionContext();
            var rStore = new RepositoryStorage(context);

            TransferTask task;

            // If We are running from a transfer action 
            if (string.IsNullOrEmpty(Request.QueryString["repo"]))
            {
                var from =
                    new Repository(RepositoryProviderCollection.Instance.GetDefault(context)); // We always transfer from default

                // parse target
                var destArr = this.ddRepo.SelectedValue.Trim().Split('\\').ToList();
                var targetRepoAlias =  destArr.FirstOrDefault() as string;
                destArr.RemoveAt(0);

                // The source is always the default repository on this path, and the target is
                // looked up by the alias chosen in the dropdown.
                var to = rStore.GetByAlias(targetRepoAlias);

                // Revision comes from the query string, read in OnInit and decoded there when
                // enc=1.
                task = new TransferTask(context, from, to, this.Revision.Trim());
                task.TaskDescription = "Transfering " + task.RevisionAlias;
                // Registering the task with TaskManager is what makes it run. The page only keeps
                // the task's UniqueId for the redirect.
                TaskManager.Instance.Add(task);
            }
            else
            {
                // The direction is reversed here: the repository named in the query string is the
                // source and the default repository receives the revision.
                this.Repo = Request.QueryString["repo"];
                var from = rStore.GetByAlias(this.Repo);
                var to =
                    new Repository(RepositoryProviderCollection.Instance.GetDefault(context));

                task = new TransferTask(context, from, to, this.Revision.Trim());
                task.TaskDescription = "Transfering " + task.RevisionAlias;
                TaskManager.Instance.Add(task);
            }

            // The task id is passed so the task manager view in dialog mode can show this task.
            this.Response.Redirect(UIConfiguration.TaskManagerView + "?dialog=true&taskId=" + task.UniqueId);
        }

        public string Revision { get; set; }

        public string Repo { get; set; }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Revision = Request.QueryString["revision"];
            // Only the exact value "1" triggers decoding. Any other value leaves the revision as
            // it was sent.
            if (!string.IsNullOrEmpty(Request.QueryString["enc"]) && Request.QueryString["enc"] == "1")
            {
                this.Revision = CompatibilityHelper.DecodeTreeNodeId(this.Revision);
            }

            // The folder panel is shown only when the request carries a folder parameter.
            if (string.IsNullOrEmpty(Request.QueryString["folder"]))
            {
                this.ppFolder.Visible = false;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Page only should load if manually running a transfer
            if (!IsPostBack)
            {
                if (string.IsNullOrEmpty(Request.QueryString["repo"]))
                {
                    litTransferHelp.Text =
                        "Commit the revision to the selected location <br/><small>You can setup additional repositories in the /config/courier.config file.</small>";

                    // The placeholder with an empty key comes first, so an empty value means no
                    // repository was chosen.
                    var items = new Dictionary<string, string> { { "", "Please choose.." } };

                    using (var context = new ExecutionContext())
                    {
                        var repoStore = new RepositoryStorage(context);
                        foreach (var repo in repoStore.GetAll())
                        {
                            // Each repository is disposed once its alias, name and folders have
                            // been read.
                            using (repo)
                            {
                                // When two repositories share an alias, the first one found is
                                // listed and the later one is skipped, along with its folders.
                                if (!items.ContainsKey(repo.Alias))
                                {
                                    items.Add(repo.Alias, repo.Name);

                                    if (repo.Provider.HasFolders)
                                        AddFolders(items, repo);
                                }
                            }
                        }
                    }

                    ddRepo.DataSource = items;
                    ddRepo.DataValueField = "Key";
                    ddRepo.DataTextField = "Value";
                    ddRepo.DataBind();
                }
                else
                {
                    // Fetch mode: the source repository is fixed by the repo query parameter, so
                    // the destination selector is hidden.
                    this.litTransferHelp.Text = "Fetch the remote revision and store it locally";
                    this.ppRepo.Visible = true;

                    // Get Repo
                    this.ppReposelection.Visible = false;
                }
            }
        }

        /// <summary>
        /// Adds folder entries under repository r to rs, keyed by the backslash-separated alias
        /// path and labelled with the name path. It recurses at most two folder levels deep.
        /// </summary>
        private void AddFolders(Dictionary<string, string> rs, Repository r, string folder = "")
        {
            // Folders are queried before the depth check runs, so the deepest call still makes one
            // provider request before returning.
            var folders = r.Provider.GetAvailableFolders(folder);

            string itemFolder;
            if (!string.IsNullOrEmpty(folder))
            {
                // Only 1 level deep. We might need to do more here to navigate deeper but so far so good
                if (folder.Split(new[] { '\\' }).Count() > 1)
                    return;

                itemFolder = folder + "\\";
            }
            else
            {
                itemFolder = "";
            }

            foreach (string f in folders)
            {
                var alias = r.Alias + '\\' + itemFolder + f;
                var name = r.Name + '\\' + itemFolder + f;

                // Dictionary.Add throws ArgumentException if this alias path is already present.
                // Unlike the top-level aliases in Page_Load, folder entries are not checked first.
                rs.Add(alias, name);
                AddFolders(rs, r, itemFolder + f);
            }
        }

        #region Designer Declarations
        protected global::System.Web.UI.WebControls.PlaceHolder settings;

        protected global::umbraco.uicontrols.Pane paneTransfer;

        protected global::System.Web.UI.WebControls.Literal litTransferHelp;

        protected global::umbraco.uicontrols.PropertyPanel ppRepo;

        protected global::umbraco.uicontrols.PropertyPanel ppFolder;

        protected global::umbraco.uicontrols.PropertyPanel ppRevision;

        protected global::umbraco.uicontrols.PropertyPanel ppReposelection;

        protected global::System.Web.UI.WebControls.DropDownList ddRepo;

        protected global::System.Web.UI.WebControls.Button transfer;

        protected global::System.Web.UI.WebControls.PlaceHolder success;
        #endregion
    }
}
