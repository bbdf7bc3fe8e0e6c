/*
 * Shows a revision held in a remote repository, with a button to transfer it. OnInit hides the
 * folder row when no folder is given and, on first load, syncs the repositories tree to the
 * revision's remote path. If the current user lacks the FetchRevisions setting, the transfer
 * button is disabled and relabelled "Not allowed". In debug mode a bug report button is added.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Umbraco.Courier.UI.Security;
using Umbraco.Courier.UI.Trees;

namespace Umbraco.Courier.UI.Pages {
    public class transferRevision : CourierBaseLicensedPage {
        private Core.Revision rev;
        public Core.Revision Revision { get { return rev; } }

        protected umbraco.uicontrols.UmbracoPanel panel;
        protected umbraco.uicontrols.Pane pane;
        protected umbraco.uicontrols.PropertyPanel ppFolder;
        protected HtmlButton bt_transfer;

        override protected void OnInit(EventArgs e) {

            // The folder row and tree sync are handled before base.OnInit; the security check and
            // debug menu run after it.
            if (String.IsNullOrEmpty(Request.QueryString["folder"])) {
                ppFolder.Visible = false;
            }

            if (!Page.IsPostBack) {
                this.ClientTools
                    .SetActiveTreeType("repositories") // The path is of the repositories tree
                    .SyncTree(LoadRepositories.CreateRemoteRevisionPath(Request["revision"], Request["folder"], Request["repo"]), false);
            }

            

            base.OnInit(e);

            // Setup security
            if (!CourierSecurity.ValidateSetting(UserSettings.FetchRevisions)) {
                bt_transfer.Disabled = true;
                bt_transfer.InnerText = "Not allowed";
            }

            if (UIConfiguration.DebugMode) {
                ImageButton bugReportButton = panel.Menu.NewImageButton();
                bugReportButton.ID = "bugreport";
                bugReportButton.ImageUrl = UIConfiguration.BugMenuBarIcon;
                bugReportButton.ToolTip = "report bug";
                bugReportButton.OnClientClick = "window.open('" + UIConfiguration.BugSubmissionURL + "');return false;";
            }
        }

        protected void Page_Load(object sender, EventArgs e) {

        }

        /// <summary>
        /// Doubles each backslash so a Windows path stays intact inside a JavaScript string
        /// literal.
        /// </summary>
        protected string JsEscape(string str)
        {
            return str.Replace("\\", "\\\\");
        }
    }
}
