/*
 * Shows a stored revision's contents and queues packaging tasks for it. On first load the page
 * makes sure the Courier root and revisions folders exist. It then reads the revision named by the
 * "revision" query value, hands it to the contents control, exposes its manifest as JSON and binds
 * the item providers to a repeater. Either package button builds a RevisionManifest, wraps it in a
 * PackagingTask against the default repository provider, adds the task to TaskManager and
 * redirects to the task manager view with the new task id.
 */
using System;
using System.IO;
using System.Web.UI.WebControls;

using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Tasks;
using Umbraco.Courier.UI.Trees;
using Umbraco.Courier.UI.Usercontrols;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Helpers.Serialization;
using Umbraco.Courier.Core.Collections.Manifests;

namespace Umbraco.Courier.UI.Pages {
    public class EditRevisions : CourierBaseLicensedPage {
        #region Controls
        protected umbraco.uicontrols.UmbracoPanel panel;
        protected umbraco.uicontrols.Pane addPane;
        protected Button packageSelectedButton;
        protected Button packageAllButton;
        protected umbraco.uicontrols.Pane paneContents;
        protected RevisionContentsOverview RevisionContents;
        protected Panel pnlProviderContents;
        protected Repeater rp_providers;
        protected TextBox txtSelectedContentIDs;
        #endregion

        #region Public Properties
        public Core.Revision Revision { get; private set; }
        /// <summary>
        /// Stays null on postbacks and when the revision query value is empty, because it is set
        /// only inside SetRevisionContents on first load.
        /// </summary>
        public string ManifestJson  { get; set; }
        #endregion

        #region Private methods
        /// <summary>
        /// Loads the revision only when the query value is present. RevisionContents.Revision is
        /// assigned in every case, so an empty query value leaves the contents control with a null
        /// revision.
        /// </summary>
        private void SetRevisionContents() {

            if (!String.IsNullOrEmpty(Request.QueryString["revision"])) {
                
                using (ExecutionContext executionContext = new ExecutionContext())
                {
                    using (RevisionStorage rs = new RevisionStorage(executionContext))
                    {
                        // The same query value is passed as both arguments to GetFromDirectory.
                        this.Revision = rs.GetFromDirectory(Request.QueryString["revision"], Request.QueryString["revision"]);
                    }
                }

                RevisionManifest inRevisionManifest = Revision.Manifest;
                // packageSelectedButton_Click later deserializes the same RevisionManifest type
                // from the posted manifestJson field.
                ManifestJson = Json.Serialize(inRevisionManifest);
                
            }

            RevisionContents.Revision = this.Revision;

        }

        #endregion

        #region Overrides

        override protected void OnInit(EventArgs e) {
            base.OnInit(e);

            #region ClientTools
            // The tree is synced only on first load, so postbacks leave the current tree selection
            // alone.
            if (!this.IsPostBack) {
                this.ClientTools
                    .SetActiveTreeType("revisions")
                    .SyncTree(LoadRevisions.CreateRevisionPath(Request["revision"]) , false);           
            }
            #endregion

            packageAllButton.Click += new EventHandler(packageAllButton_Click);
            // The client function's return value decides whether the postback happens; if it
            // returns false, the server Click handler never runs.
            packageAllButton.OnClientClick += "return packageAll();";

            packageSelectedButton.Click += new EventHandler(packageSelectedButton_Click);
            packageSelectedButton.OnClientClick += "return packageSelected();";

            // In debug mode a bug report button opens the submission URL in a new window, and its
            // "return false" stops any postback.
            if (UIConfiguration.DebugMode) {
                panel.hasMenu = true;
                ImageButton bugReportButton = panel.Menu.NewImageButton();
                bugReportButton.ID = "bugreport2";
                bugReportButton.ImageUrl = UIConfiguration.BugMenuBarIcon;
                bugReportButton.ToolTip = "report bug";
                bugReportButton.OnClientClick = "window.open('" + UIConfiguration.BugSubmissionURL + "');return false;";
            }
        }

        private void packageSelectedButton_Click(object sender, EventArgs e) {

            // The manifest comes from the client's posted form field, not from the stored
            // revision, so only what the page script selected is packaged.
            var manifest = Json.Deserialise<RevisionManifest>(Request["manifestJson"]);

            // JSON that parses but has no Providers list is rejected before any task or context is
            // created.
            if(manifest.Providers == null)
              throw new InvalidOperationException("Could not parse the manifestJson data, it does not contain the correct JSON format");


            // The context is handed to the task and is not disposed in this handler.
            var context = new ExecutionContext();

            // Both the package target and the revision source are built from the default
            // repository provider of the same context.
            var packageTo = new Core.Repository(RepositoryProviderCollection.Instance.GetDefault(context));
            var revisionRepository = new Core.Repository(RepositoryProviderCollection.Instance.GetDefault(context));
            
            var task = new Core.Tasks.PackagingTask(context, packageTo, revisionRepository, Request.QueryString["revision"], this.User);
            task.Manifest = manifest;
            task.TaskDescription = "Packaging " + task.RevisionAlias;


            TaskManager.Instance.Add(task);

            // Redirects at once, without waiting for the queued task.
            RedirectAfterPackage(task.UniqueId.ToString());
        }

        #endregion
        #region Event Handlers
        private void packageAllButton_Click(object sender, EventArgs e)
        {

            // Every item provider gets an entry with IncludeAll set, so the whole revision is
            // packaged rather than a client selection.
            RevisionManifest manifestToPackage = new RevisionManifest();
            // This context serves only to list providers and is disposed. The task below gets a
            // fresh context that is not disposed here.
            using (ExecutionContext context = new ExecutionContext())
            {
                var itemProviders = ItemProviderCollection.Instance.GetProviders(context);

                foreach (var provider in itemProviders)
                {
                    var i = new Core.Collections.Manifests.Provider();
                    i.Id = provider.Id;
                    i.IncludeAll = true;
                    manifestToPackage.Providers.Add(i);
                }
               
            }
            
            {
                ExecutionContext context = new ExecutionContext();

                var packageTo = new Core.Repository(RepositoryProviderCollection.Instance.GetDefault(context));
                var revisionRepository = new Core.Repository(RepositoryProviderCollection.Instance.GetDefault(context));
                var task = new Core.Tasks.PackagingTask(context, packageTo, revisionRepository, Request.QueryString["revision"], this.User);

                task.Manifest = manifestToPackage;
                task.TaskDescription = "Packaging " + task.RevisionAlias;

                TaskManager.Instance.Add(task);

                RedirectAfterPackage(task.UniqueId.ToString());
            }
            
        }

        protected void Page_Load(object sender, EventArgs e) {

            // Ensure correct directories are created
            if (!Directory.Exists(Umbraco.Courier.Core.Context.Current.MapPath(Settings.rootPath)))
                Directory.CreateDirectory(Umbraco.Courier.Core.Context.Current.MapPath(Settings.rootPath));
            if (!Directory.Exists(Umbraco.Courier.Core.Context.Current.MapPath(Settings.revisionsPath)))
                Directory.CreateDirectory(Umbraco.Courier.Core.Context.Current.MapPath(Settings.revisionsPath));

            // Revision loading and provider binding run only on first load; postbacks rely on view
            // state.
            if (!Page.IsPostBack) {
                this.SetRevisionContents();

                // DataBind runs after this context has been disposed, using the provider list
                // already fetched.
                using (var context = new ExecutionContext()) {
                    this.rp_providers.DataSource = ItemProviderCollection.Instance.GetProviders(context);
                }
                this.rp_providers.DataBind();
            }
        }
        #endregion

        #region Util methods
        /// <summary>
        /// Passes the revision alias, from=package, redirWhenDone=true and the task id to the task
        /// manager view. It then ends the response so nothing after the handler runs.
        /// </summary>
        private void RedirectAfterPackage(string taskId) 
        {
            Response.Redirect(UIConfiguration.TaskManagerView + "?revision=" + Request.QueryString["revision"] + "&from=package&redirWhenDone=true&taskId=" + taskId);
            Response.End();
        }
        #endregion

    }
    /// <summary>
    /// Pairs an item with an integer level; both are set by the constructor.
    /// </summary>
    internal class PackagedItem
    {
        public int Level { get; set; }
        public Core.Item Item { get; set; }
        public PackagedItem(Core.Item item, int level)
        {
            this.Level = level;
            this.Item = item;
        }
    }
}
