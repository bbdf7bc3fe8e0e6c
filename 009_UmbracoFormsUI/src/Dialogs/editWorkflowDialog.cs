/*
 * Dialog that adds or edits a workflow for a form, driven by the query values form, guid (an
 * existing workflow) and state. Page_Load runs on every request: it fills the type list on first
 * load and loads any existing workflow. Whenever a type is selected, Page_Load calls LoadSettings
 * to rebuild the setting controls, which also fills wfSettings. Button1_Click runs after that,
 * copies the values held in wfSettings onto the workflow and has the type validate them. It then
 * either shows the errors or saves the workflow and reloads the parent page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using umbraco.uicontrols;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.UI.Webservices;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.UI.Dialogs
{
    public class editWorkflowDialog : Pages.ContourBasePage
    {
        /// <summary>
        /// Filled by LoadSettings with one setting type per setting key, and Button1_Click reads
        /// each Value back from it.
        /// </summary>
        Dictionary<string, FieldSettingType> wfSettings = new Dictionary<string, FieldSettingType>();
        /// <summary>
        /// Defaults to a new workflow so LoadSettings can check w.Settings when nothing is being
        /// edited.
        /// </summary>
        Workflow w = Workflow.Create();

        WorkflowType wt;

        protected ValidationSummary valSum;
        protected PlaceHolder phVals;
        protected Pane paneMainSettings;
        protected PropertyPanel PropertyPanel1;
        protected TextBox txtName;
        protected PropertyPanel PropertyPanel2;
        protected CheckBox cbActive;
        protected PropertyPanel PropertyPanel3;
        protected DropDownList ddType;
        protected Pane settingsHolder;
        protected PlaceHolder PlaceHolder1;
        protected Button Button1;
        protected Button Button2;

        protected void Page_Load(object sender, EventArgs e)
        {
            AjaxHelpers.EnsureWorkflowCalls(Page);
            if (!Page.IsPostBack)
            {
                ddType.Items.Add(new ListItem("Choose", ""));
                foreach (var prov in WorkflowTypeProviderCollection.Instance.GetProviders())
                {
                    ddType.Items.Add(new ListItem(prov.Name, prov.Id.ToString()));
                }
            }

            FormStorage fs = new FormStorage();

            // The form from the query is replaced by the workflow's own form when an existing
            // workflow is loaded.
            Form form = fs.GetForm(new Guid(Request["form"]));

            if (!string.IsNullOrEmpty(Request["guid"]))
            {
                var guid = new Guid(Request["guid"]);
                var ws = new WorkflowStorage();
                w = ws.GetWorkflow(guid);
                ws.Dispose();

                form = fs.GetForm(w.Form);

                if (!Page.IsPostBack)
                {
                    txtName.Text = w.Name;
                    cbActive.Checked = w.Active;

                    if (w.Type != null)
                        ddType.SelectedValue = w.Type.Id.ToString();
                }
            }
            else
            {
                this.Button1.Text = "Add";
                this.Button2.Text = "Add";
            }
            fs.Dispose();

            // Hidden unless a type is selected and LoadSettings finds that the type has settings.
            settingsHolder.Visible = false;
            if (ddType.SelectedValue != "")
                LoadSettings(form);
        }

        /// <summary>
        /// Rebuilds, on each request, the description and one control per setting of the selected
        /// type. Each control is preloaded with the value stored on the workflow when the workflow
        /// has that key.
        /// </summary>
        protected void LoadSettings(Form form)
        {

            wt = WorkflowTypeProviderCollection.Instance.GetProvider(new Guid(ddType.SelectedValue));
            // first clear controls 
            PlaceHolder1.Controls.Clear();

            // check if we've got settings 
            settingsHolder.Visible = wt.Settings().Count > 0;

            // A name is suggested only when the field is empty: a type named X with state S gives
            // "X when S".
            if (string.IsNullOrEmpty(txtName.Text))
                txtName.Text = wt.Name + " when " + Request["state"];

            PlaceHolder1.Visible = true;

            var descriptionPanel = new PropertyPanel();
            descriptionPanel.ID = "WorkflowDescription_panel";
            var lt = new Literal();
            lt.ID = "WorkflowDescription";
            lt.Text = "<em>" + wt.Description + "</em>";
            descriptionPanel.Text = "Description";
            descriptionPanel.Controls.Add(lt);
            PlaceHolder1.Controls.Add(descriptionPanel);


            foreach (var setting in wt.Settings())
            {
                var fieldSettingType = setting.Value.GetFieldSettingType();
                // Add throws on a repeated key, and Page_Load calls this once per request on a
                // fresh page instance.
                this.wfSettings.Add(setting.Key, fieldSettingType);


                PropertyPanel pp = new PropertyPanel();
                pp.Text = setting.Value.GetName();
                pp.Text += "<br/><small>" + setting.Value.description + "</small>";
                if (w.Settings.ContainsKey(setting.Key))
                    fieldSettingType.Value = w.Settings[setting.Key];
                pp.Controls.Add(fieldSettingType.RenderControl(setting.Value, form));

                this.PlaceHolder1.Controls.Add(pp);
            }
        }

        /// <summary>
        /// This local w shadows the field. For a new workflow, ExecutesOn comes from the state
        /// query value, which must name a FormState member or Enum.Parse throws. When guid is
        /// given, the stored workflow replaces the new one and keeps its own state and form.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            var w = Workflow.Create();
            w.ExecutesOn = (FormState)Enum.Parse(typeof(FormState), Request["state"]);
            w.Form = new Guid(Request["form"]);

            var wss = new WorkflowStorage();

            if (!string.IsNullOrEmpty(Request["guid"]))
            {
                var guid = new Guid(Request["guid"]);
                w = wss.GetWorkflow(guid);
            }

            w.Name = txtName.Text;
            w.Active = cbActive.Checked;

            // Settings are rebuilt from wfSettings, so any key the current type does not have is
            // dropped.
            w.Settings.Clear();

            foreach (var wfSetting in wfSettings)
            {
                w.Settings.Add(wfSetting.Key, wfSetting.Value.Value);
            }

            // validate the settings for the current Type
            var result = new List<Exception>();


            // When no type is selected, one error is produced and validation is skipped.
            if (ddType.SelectedValue != "")
            {
                w.Type = WorkflowTypeProviderCollection.Instance.GetProvider(new Guid(ddType.SelectedValue));
                w.Type.LoadSettings(w);
                result = w.Type.ValidateSettings();
            }
            else result.Add(new Exception("Please select a type"));


            if (result.Any())
            {
                foreach (var fe in result)
                {
                    // Each error becomes a validator already marked invalid, carrying its message
                    // for the validation summary.
                    var l = new CustomValidator();
                    l.ErrorMessage = fe.Message;
                    l.IsValid = false;
                    l.Visible = false;
                    this.phVals.Controls.Add(l);
                }
                wss.Dispose();
            }
            else
            {
                // An empty Id selects insert, and any other Id selects update.
                if (w.Id != Guid.Empty)
                    wss.UpdateWorkflow(w);
                else
                    wss.InsertWorkflow(w);

                wss.Dispose();

                // Reloads the parent page by reassigning its own location.
                ScriptManager.RegisterClientScriptBlock(Page, this.GetType(), "closedialog", "parent.document.location.href = parent.document.location.href;", true);
            }
        }
    }
}
