/*
 * Shows the workflows attached to the form named by the "guid" request value, grouped by the form
 * state they run on. OnInit loads all of the form's workflows once. Then, for every FormState
 * value, it adds to phStates a panel holding a repeater bound to that state's workflows, followed
 * by an arrow div. Page_Load registers the client workflow calls, and btnDelete_Click removes a
 * single workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.UI.Webservices;


namespace Umbraco.Forms.UI.Pages
{
    public class editFormWorkflows : ContourBasePage
    {
        protected umbraco.uicontrols.UmbracoPanel Panel1;
        protected umbraco.uicontrols.Pane pane1;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel1;
        protected PlaceHolder phStates;

        Dictionary<string, FieldSettingType> wfSettings = new Dictionary<string, FieldSettingType>();

        Guid m_currentWorkFlowType = Guid.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            AjaxHelpers.EnsureWorkflowCalls(Page);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (Config.IsInBeta())
            {
                ImageButton ib = Panel1.Menu.NewImageButton();
                ib.ID = "bugreport";
                ib.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_bug.gif";
                ib.AlternateText = "report bug";
                ib.OnClientClick = "window.open('http://support.example/contour-bug-submission');return false;";
            }

            List<Workflow> workflows;
            // Workflows are loaded once and then split by state below. Both storage objects
            // are disposed once the workflows are loaded.
            using (WorkflowStorage ws = new WorkflowStorage())
            using (FormStorage fs = new FormStorage())
                workflows = ws.GetAllWorkFlows(fs.GetForm(new Guid(Request["guid"])));

            //put into a seperated pane
            List<FormState> advancedWorflows = new List<FormState>();
            // Panels and arrows for these three states get an extra "advanced" CSS class in the
            // loop below.
            advancedWorflows.Add(FormState.Approved);
            advancedWorflows.Add(FormState.Deleted);
            advancedWorflows.Add(FormState.Disapproved);

            // A panel is built for every state, including states with no workflows, whose repeater
            // then binds an empty list. Because the controls are built in OnInit, they are
            // recreated on each request, postbacks included.
            foreach (FormState state in Enum.GetValues(typeof(FormState)))
            {
                Panel p = new Panel();
                p.ID = state.ToString() + "_panel";
                string css = "arrow";
                p.CssClass = "stateholder " + state.ToString();
                if (advancedWorflows.Contains(state))
                {
                    p.CssClass += " advanced";
                    css = "arrow advanced";
                }
                Repeater r = new Repeater();
                r.ID = state.ToString();
                r.HeaderTemplate = new WorkflowStateHeaderTemplate();
                r.ItemTemplate = new WorkflowStateTemplate();
                r.FooterTemplate = new WorkflowStateFooterTemplate();

                // Keeps only the workflows that run on this state and orders them by SortOrder.
                List<Workflow> stateSpecificWorkflow = workflows.FindAll(w => w.ExecutesOn == state).OrderBy(workf => workf.SortOrder).ToList();

                r.DataSource = stateSpecificWorkflow;
                r.DataBind();

                p.Controls.Add(r);
                Literal l = new Literal();
                // The arrow div follows every panel, the last one included, and carries the
                // advanced class whenever its panel does.
                l.Text = "<div class='" + css + "'></div>";

                //add the panel to the pane
                phStates.Controls.Add(p);

                //add arrow
                phStates.Controls.Add(l);
            }
        }

        /// <summary>
        /// The sender must be a LinkButton whose CommandArgument holds a workflow Guid; the
        /// workflow is fetched by that id and then deleted.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            WorkflowStorage wfs = new WorkflowStorage();

            //perform deletion
            Workflow w = wfs.GetWorkflow(new Guid(((LinkButton)sender).CommandArgument));
            wfs.DeleteWorkflow(w);
        }
    }
}
