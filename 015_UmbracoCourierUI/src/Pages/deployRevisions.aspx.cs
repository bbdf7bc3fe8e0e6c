/*
 * Shows a deploy page for the revisions named in the comma-separated "actionRevisions" request
 * value, and queues their extraction. On first load, the "action" request value picks the view:
 * "directDeploy" shows the intro and start panes, sets a new status id and lists the revisions,
 * while "directDeployDone" shows the done pane with the same list. The deploy button's click
 * handler adds one extraction task per revision to the task manager, then redirects to the task
 * manager view. The parsed revision list is cached in a field for the rest of the request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Tasks;

namespace Umbraco.Courier.UI.Pages
{
    public class deployRevisions : CourierBaseLicensedPage
    {
        private const string ScriptIncludes = "<script type=\"text/javascript\" src=\"/umbraco_client/ui/jquery.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/Application/NamespaceManager.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/Application/jQuery/jquery.cookie.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/ui/jqueryui.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/Application/UmbracoUtils.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/Application/UmbracoApplicationActions.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/Application/UmbracoClientManager.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/ui/default.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/modal/modal.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/panel/javascript.js\"></script><script type=\"text/javascript\" src=\"/umbraco_client/scrollingmenu/javascript.js\"></script><script type=\"text/javascript\" src=\"../Scripts/jquery.simplemodal-1.2.3.js\" ></script>";

        protected HiddenField StatusIdField;
        protected umbraco.uicontrols.UmbracoPanel panel2;
        protected umbraco.uicontrols.Pane p_intro;
        protected Button deployButton;
        protected CheckBox cb_overwriteExistingItems;
        protected CheckBox cb_overwriteExistingDependencies;
        protected CheckBox cb_overwriteExistingResources;
        protected umbraco.uicontrols.Pane p_start;
        protected Repeater rRevisionSort;
        protected umbraco.uicontrols.Pane p_done;
        protected Repeater rRevision;

        /// <summary>
        /// Gets the action revisions, passed through as a comma delimited string
        /// </summary>
        public string[] ActionRevisions
        {
            get
            {
                // Parsed once and cached. For example, "r1,,r2," splits into ["r1","r2"] because
                // empty entries are dropped. A null chained result falls back to an empty array,
                // so the repeaters bind nothing and the click loop queues no tasks.
                return _actionRevisions ?? (_actionRevisions = Request["actionRevisions"].IfNotNull(ar => ar.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) ?? new string[] { });
            }
        }

        private string[] _actionRevisions;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Attached on every request, including postbacks, so that the button's click event can
            // reach the handler.
            deployButton.Click += DeployClick;

            // The panes and repeaters are only set up on the first load, because a postback comes
            // from the deploy button and ends in a redirect.
            if (!this.IsPostBack)
            {

                if (Request["action"] == "directDeploy")
                {
                    // A new GUID is generated on each first load of the start view and kept in the
                    // hidden field across the postback.
                    StatusIdField.Value = Guid.NewGuid().ToString();
                    p_intro.Visible = true;
                    p_start.Visible = true;

                    rRevisionSort.DataSource = ActionRevisions;
                    rRevisionSort.DataBind();
                }
                else if (Request["action"] == "directDeployDone")
                { 
                    p_done.Visible = true;

                    rRevision.DataSource = ActionRevisions;
                    rRevision.DataBind();
                }
            }            
        }

        private void DeployClick(object sender, EventArgs e)
        {
            foreach (var action in ActionRevisions)
            {
                // Each revision gets its own context. Source and destination repositories are both
                // built from the default provider resolved through that context.
                var context = new ExecutionContext();
                
                var repositorySource = new Repository(RepositoryProviderCollection.Instance.GetDefault(context));
                var repositoryDestination = new Repository(RepositoryProviderCollection.Instance.GetDefault(context));

                var task = new ExtractionTask(context, repositorySource, repositoryDestination, action, User);

                // The values of the three overwrite checkboxes are not read here; every queued
                // task uses Always for all three modes.
                task.OverwriteExistingDependencies = OverwriteMode.Always;
                task.OverwriteExistingitems = OverwriteMode.Always;
                task.OverwriteExistingResources = OverwriteMode.Always;
                task.TaskDescription = "Extracting " + action;
                TaskManager.Instance.Add(task);
            }

            // Runs after all tasks are queued, so with an empty revision list it redirects without
            // adding any tasks.
            Response.Redirect(UIConfiguration.TaskManagerView);
        }       
    }
}
