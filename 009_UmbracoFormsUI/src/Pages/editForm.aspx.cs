/*
 * Builds the form editor page. A Designer tab holds the form design surface, and a Settings tab
 * holds fields that Page_Load fills on first load from the form named by the "guid" query value.
 * OnInit loads the EditForm user control twice, once for the design surface and once for its modal
 * dialogs. It also adds menu entries that differ by Umbraco version: image buttons before version
 * 7, and a Bootstrap button plus an Actions drop-down from version 7. Every save entry runs the
 * client-side SaveDesign script and cancels the postback.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using umbraco.BasePages;
using umbraco.uicontrols;
using umbraco.cms.presentation.Trees;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using umbraco;

namespace Umbraco.Forms.UI.Pages
{
    public partial class editForm : ContourBasePage
    {
        /// <summary>
        /// Created in OnInit, so it exists before Page_Load sets its Value and before
        /// ContentPickerID is read.
        /// </summary>
        private Core.Controls.ContentPickerWithXpathOption contentPicker;
        protected void Page_Load(object sender, EventArgs e)
        {
            Webservices.AjaxHelpers.EnsureDesignerCalls(Page);
            if (!IsPostBack)
            {
                // new Guid throws when "guid" is missing or malformed.
                Guid guid = new Guid(Request["guid"]);
                FormStorage fs = new FormStorage();
                Form f = fs.GetForm(guid);

                txtName.Text = f.Name;
                cbManualApproval.Checked = f.ManualApproval;

                txtMessage.Text = f.MessageOnSubmit;
                txtInvalidErrorMessage.Text = f.InvalidErrorMessage;
                txtRequiredErrorMessage.Text = f.RequiredErrorMessage;
                cbShowValidationSummary.Checked = f.ShowValidationSummary;
                cbHideFieldValidation.Checked = f.HideFieldValidation;
                // Only the radio matching the stored indication type is checked; a type outside
                // these three leaves all of them unchecked.
                if (f.FieldIndicationType == Core.Enums.FormFieldIndication.None) rbNoIndicator.Checked = true;
                if (f.FieldIndicationType == Core.Enums.FormFieldIndication.Mandatory) rbMandatoryOnly.Checked = true;
                if (f.FieldIndicationType == Core.Enums.FormFieldIndication.Optional) rbOptionalFieldsOnly.Checked = true;
                txtIndicator.Text = f.Indicator;

                cbDisableDefaultStylesheet.Checked = f.DisableDefaultStylesheet;

                // A non-zero page id takes precedence, so 1050 fills the picker with "1050". The
                // XPath is used only when no page id is stored.
                if (f.GoToPageOnSubmit != 0) contentPicker.Value = f.GoToPageOnSubmit.ToString();
                else if (!string.IsNullOrEmpty(f.XPathOnSubmit)) contentPicker.Value = f.XPathOnSubmit;


                cbStoreRecordslocally.Checked = f.StoreRecordsLocally;
                // The record storage pane is shown only for a form bound to a data source, that
                // is, one with a non-empty DataSource Guid.
                if (!f.DataSource.Equals(Guid.Empty))
                {
                    RecordStoragePane.Visible = true;
                }
            }
            // This is checked on every load, so any request carrying a "save" value shows the
            // saved message.
            if (Request["save"] != null)
            {
                ((BasePage)Page).speechBubble(BasePage.speechBubbleIcon.save, "Form saved", "");
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The same user control is loaded twice with one render mode each, both for the same
            // form Guid: the design surface goes into DesignerPane and the modal dialogs into
            // phModals.
            Control c = new System.Web.UI.UserControl().LoadControl("~/usercontrols/umbracoContour/EditForm.ascx");
            ((Usercontrols.EditForm)c).FormGuid = new Guid(Request["guid"]);
            ((Usercontrols.EditForm)c).ControlRenderMode = Usercontrols.EditForm.RenderMode.DesignSurfaceOnly;

            DesignerPane.Controls.Add(c);



            Control c2 = new System.Web.UI.UserControl().LoadControl("~/usercontrols/umbracoContour/EditForm.ascx");
            ((Usercontrols.EditForm)c2).FormGuid = new Guid(Request["guid"]);
            ((Usercontrols.EditForm)c2).ControlRenderMode = Usercontrols.EditForm.RenderMode.ModalsOnly;
            phModals.Controls.Add(c2);


            TabPage tp = TabView1.NewTabPage("Designer");
            tp.Controls.Add(DesignerPane);



            // {0} receives the list items gathered below. From version 7, the result becomes the
            // Actions drop-down in the Designer tab menu.
            string dropDownOutterTemplate = @"
             <div class='btn-group'>
                <button type='button' class='btn btn-default dropdown-toggle' data-toggle='dropdown'>
                  Actions
                  <span class='caret'></span>
                </button>
                <ul class='dropdown-menu'>
                  {0}
                </ul>
            </div>";
            string actionsDropDown = string.Empty;
            string actionWorkflow = string.Empty;
            string actionDefaults = string.Empty;

            if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
            {
                ImageButton save = tp.Menu.NewImageButton();
                save.ImageUrl = umbraco.GlobalSettings.Path + "/images/editor/save.gif";
                save.ToolTip = "Save";
                // Returning false after SaveDesign stops the button from posting back.
                save.OnClientClick = "SaveDesign();return false;";
            }
            else
            {
                Button saveButton = new Button();
                saveButton.CssClass = "btn btn-primary";
                saveButton.OnClientClick = "SaveDesign();return false;";
                saveButton.Text = "Save";
                saveButton.ToolTip = "Save";
                tp.Menu.Controls[0].Controls.Add(saveButton);
            }


                // The preview button is added only before version 7.
                if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                {
                    
                    tp.Menu.InsertSplitter();

                    ImageButton previewform = tp.Menu.NewImageButton();
                    previewform.ID = "previewform";
                    previewform.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_preview.gif";
                    previewform.ToolTip = "Preview Field";
                    previewform.OnClientClick = "ShowPreviewFormDialog();return false;";
                }

                // Workflow editing is offered only to users allowed to manage workflows. Before
                // version 7 it is an image button; from version 7 it is a drop-down item.
                if (Security.CanCurrentUserManageWorkflows())
                {
                    if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                    {
                        tp.Menu.InsertSplitter();
                        ImageButton workflow = tp.Menu.NewImageButton();
                        workflow.ID = "workflowredirect";
                        workflow.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_workflow.gif";
                        workflow.ToolTip = "Edit workflows";
                        workflow.OnClientClick = "ShowFormWorkflows();return false;";
                    }
                    else 
                    {
                        actionWorkflow = "<li><a href='#' onclick='ShowFormWorkflows();return false;'>Edit workflows</a></li>";
                    }
                }  



                ImageButton bugreport;
            if (Config.IsInBeta())
            {
                bugreport = tp.Menu.NewImageButton();
                bugreport.ID = "bugreport";
                bugreport.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_bug.gif";
                bugreport.ToolTip = "report bug";
                bugreport.OnClientClick = "window.open('http://support.example/contour-bug-submission');return false;";
            }


            TabPage tp2 = TabView1.NewTabPage("Settings");
            tp2.Controls.Add(MainSettingsPane);
            // ShowXPath lets the picker hold an XPath as well as a page id, matching the two ways
            // Page_Load fills it.
            contentPicker = new Core.Controls.ContentPickerWithXpathOption();
            contentPicker.ShowXPath = true;
            phContentPicker.Controls.Add(contentPicker);
            tp2.Controls.Add(StylingSettingsPane);
            tp2.Controls.Add(MandatoryIndicationSettingsPage);
            tp2.Controls.Add(ValidationSettingsPane);
            tp2.Controls.Add(SubmitSettingsPane);
            tp2.Controls.Add(RecordStoragePane);
            if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
            {
                ImageButton save2 = tp2.Menu.NewImageButton();
                save2.ImageUrl = umbraco.GlobalSettings.Path + "/images/editor/save.gif";
                save2.ToolTip = "Save";
                save2.OnClientClick = "SaveDesign();return false;";
                tp2.Menu.InsertSplitter();
                ImageButton usesettingsasdefault = tp2.Menu.NewImageButton();
                usesettingsasdefault.ID = "usesettingsasdefault";
                usesettingsasdefault.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_settings.png";
                usesettingsasdefault.ToolTip = "Use settings as default";
                usesettingsasdefault.OnClientClick = "SetDefaultSettings();return false;";
            }
            else
            {
                // This item is always set from version 7 on, so the Actions drop-down there always
                // holds at least this entry.
                actionDefaults = "<li><a href='#' onclick='SetDefaultSettings();return false;'>Save settings as default</a></li>";
            }


            // from v7
            if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
            {   
                tp.Menu.Controls[0].Controls.Add(new LiteralControl(string.Format(dropDownOutterTemplate, actionsDropDown + actionWorkflow + actionDefaults)));
            }
        }


        /// <summary>
        /// Exposes the content picker's client-side id.
        /// </summary>
        public string ContentPickerID
        {
            get { return contentPicker.ClientID; }
        }


        /// <summary>
        /// Returns a fresh Guid on every read, so no two reads give the same value.
        /// </summary>
        public string Random
        {
            get { return Guid.NewGuid().ToString(); }
        }
    }
}
