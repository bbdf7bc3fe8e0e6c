/*
 * Shows one repository with the folders and revisions it offers, and pulls selected revisions into
 * local storage. OnInit resolves the repository alias from "repo" and the current folder from
 * "folder", syncs the repositories tree, and fills a repeater. The list holds a "/.." entry when
 * inside a folder, then each subfolder as "/name", then the available revisions. The transfer
 * handler fetches each selected revision through the Transfering service and redirects to the same
 * URL with transferedRepositories set. The next OnInit turns that value into a success message and
 * refreshes the revisions tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.UI.Trees;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.UI.Pages {
    public class editRepository : CourierBaseLicensedPage {

        #region Private Members
        /// <summary>
        /// Lazy caches behind the properties below; null means the request has not been read yet.
        /// </summary>
        private string _folder, _repo, _transferedRepositories;
        #endregion

        #region Controls
        protected umbraco.uicontrols.UmbracoPanel panel;
        protected umbraco.uicontrols.Pane paneRepoDetails;
        protected umbraco.uicontrols.PropertyPanel ppName;
        protected umbraco.uicontrols.PropertyPanel ppType;
        protected umbraco.uicontrols.PropertyPanel ppFolder;
        protected umbraco.uicontrols.Pane paneRepoRevisions;
        protected Repeater rp_revisions;
        protected Button TransferSelectedRevisions;
        #endregion

        #region Public Properties
        public Repository Repository { get; private set; }
        public string Folder {
            // Worked out from the request on first read and cached for the rest of the request;
            // the setter overrides it.
            get { return this._folder ?? (this._folder = this.GetFolder()); }
            set { this._folder = value; }
        }
        public string Repo {
            get { return this._repo ?? (this._repo = Request["repo"]); }
            set { this._repo = value; }
        }
        public string TransferedRepositories {
            get { return _transferedRepositories ?? (_transferedRepositories = Request.QueryString["transferedRepositories"]); }
        }
        #endregion

        #region Private/Protected Methods
        /// <summary>
        /// A path ending in "\.." loses its last two segments, so "a\b\.." splits into a, b, "..",
        /// keeps only a, and becomes "a". A missing value gives an empty string.
        /// </summary>
        private string GetFolder() {

            string folder = Request["folder"] ?? "";
            if (folder.EndsWith("\\..")) {
                List<string> folders = folder.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                folders.RemoveAt(folders.Count - 1);
                folders.RemoveAt(folders.Count - 1);
                folder = string.Join("\\", folders);
            }

            return folder ?? "";
        }


        #endregion

        #region Overrides
        override protected void OnInit(EventArgs e) {

            base.OnInit(e);

            this.TransferSelectedRevisions.Click += new EventHandler(TransferSelectedItemsClick);


            #region ClientTools
            // The tree is synced only on first load, so postbacks keep the current selection.
            if (!this.IsPostBack) {
                this.ClientTools
                    .SetActiveTreeType("repositories")
                    .SyncTree(LoadRepositories.CreateRepositoryPath(this.Folder, this.Repo), false);
            }

            // Empty parts are dropped, so "r1,r2," counts as 2 transferred revisions.
            if (!string.IsNullOrEmpty(this.TransferedRepositories)) {
                string[] repos = this.TransferedRepositories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Names are HTML-encoded before they are joined with line breaks into the message
                // text.
                this.ClientTools.ShowSpeechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.success, "Successfully transfered {0} repositories".InvariantFormat(repos.Length), String.Join("<br/>", repos.Select(r => Server.HtmlEncode(r)).ToArray()));
                this.ClientTools.SetActiveTreeType("revisions").SyncTree("-1,init", true); // Update the revisions tree (root "init") to display changes made.
            }
            #endregion

            // Hide folders for web repositories
            if (string.IsNullOrEmpty(this.Folder))
                ppFolder.Visible = false;

            if (UIConfiguration.DebugMode) {
                panel.hasMenu = true;
                ImageButton bugReportButton = panel.Menu.NewImageButton();
                bugReportButton.ID = "bugreport";
                bugReportButton.ImageUrl = UIConfiguration.BugMenuBarIcon;
                bugReportButton.ToolTip = "report bug";
                bugReportButton.OnClientClick = "window.open('" + UIConfiguration.BugSubmissionURL + "');return false;";
            }

            // OnInit stops here if there is no alias, before any storage lookup.
            if (string.IsNullOrEmpty(this.Repo)) throw new Exception("Repo alias not provided");

            using (ExecutionContext executionContext = new ExecutionContext()) {

                var repositoryStorage = new RepositoryStorage(executionContext);
                this.Repository = repositoryStorage.GetByAlias(Request.QueryString["repo"]);
            }

            var folder = this.Folder;
            // Only WebException is caught below; any other failure from the provider goes up out
            // of OnInit.
            try {
                List<string> availableRevisions = this.Repository.Provider.GetAvailableRevisions().ToList();

                {
                    var availableFolders = this.Repository.Provider.GetAvailableFolders(folder);
                    if (availableFolders.Length > 0)
                        availableRevisions.InsertRange(0, availableFolders.Select(f => "/" + f.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault()));
                }


                // Added last, so it ends up first in the list; GetFolder resolves a folder value
                // ending in "\.." to its parent.
                if (!string.IsNullOrEmpty(folder))
                    availableRevisions.Insert(0, "/..");



                // The warning shows only when the list is completely empty, so inside a subfolder
                // the "/.." entry alone keeps it hidden.
                if (!availableRevisions.Any())
                    paneRepoRevisions.Controls.Add(new LiteralControl("<p style='margin-top:10px;' class='alert alert-warn'>This repository doesn't have any revisions</p>"));

                this.rp_revisions.DataSource = availableRevisions.ToArray();
                this.rp_revisions.DataBind();

            } catch (WebException) {
                paneRepoRevisions.Controls.Add(new LiteralControl("<div class=\"error\" style=\"margin:5px 0;\">Could not connect to the remote repository</div>"));
            }
        }
        #endregion

        #region Event Handlers
        private void TransferSelectedItemsClick(object sender, EventArgs e) {

            string selectedRevisions = Request["revisionsToTransfer"];
            // With nothing selected, no transfer happens but the redirect still runs with an empty
            // transferedRepositories value, which OnInit ignores.
            if (!string.IsNullOrEmpty(selectedRevisions)) {
                string[] revisionsToTransfer = selectedRevisions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToArray();

                using (ExecutionContext context = new ExecutionContext()) {
                    var transfer = new Core.Services.Transfering(context);
                    // All revisions are fetched one after another through one Transfering instance
                    // and one context, each from the repository named in the query string.
                    foreach (string revision in revisionsToTransfer) {
                        transfer.GetRevision(revision, Request.QueryString["repo"]);
                    }
                }
            }

            // Append query string argument for what repositories was transfered
            string url = new Regex("&transferedRepositories=[a-zA-Z-_0-9,]+").Replace(Request.Url.AbsoluteUri, "");
            // The regex above removes any earlier transferedRepositories parameter, so repeated
            // transfers don't pile up copies in the URL. Passing true ends the response.
            Response.Redirect(url + "&transferedRepositories=" + selectedRevisions, true);

        }
        protected void Page_Load(object sender, EventArgs e) {

        }
        #endregion

        /// <summary>
        /// Doubles each backslash so a Windows path stays intact inside a JavaScript string
        /// literal, so a\b becomes a\\b.
        /// </summary>
        protected string JsEscape(string str) {
            return str.Replace("\\", "\\\\");
        }
    }
}
