/*
 * Creates a new form or opens an existing one, and shows it in a two-tab view with a designer tab
 * and a settings tab. OnInit runs on every request and builds the tabs, moving the settings panes
 * and a code-built content picker into the Settings tab. On the first request, Page_Load does one
 * of two things. Given a guid, it loads that form into designer controls and fills the settings
 * fields; otherwise it lists the configured templates for the create pane. btnCreate_Click saves a
 * new form, blank or from a template, and then switches to the same tab view. Client script
 * registered in both paths selects the first tab and passes the form id to the browser.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using umbraco;
using umbraco.IO;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using umbraco.cms.presentation.Trees;
using umbraco.cms.presentation;

using System.IO;
using System.Web.Script.Serialization;

using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.UI.Usercontrols;
using umbraco.BasePages;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.UI.Pages;

namespace Umbraco.Forms.UI.Dialogs
{
    public partial class formPickerCreateFormDialog : ContourBasePage
    {
        protected umbraco.uicontrols.Pane createpane;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel3;
        protected System.Web.UI.WebControls.TextBox txtCreate;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.Button btnCreate;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel4;
        protected System.Web.UI.WebControls.ListBox formTemplate;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel5;
        

        protected umbraco.uicontrols.TabView form_options;
        protected umbraco.uicontrols.Pane phdesigner;

        protected umbraco.uicontrols.Pane MainSettingsPane;
        protected umbraco.uicontrols.PropertyPanel ppName;
        protected System.Web.UI.WebControls.TextBox txtName;
        protected umbraco.uicontrols.PropertyPanel ppManualApproval;
        protected System.Web.UI.WebControls.CheckBox cbManualApproval;
        
        protected umbraco.uicontrols.Pane SubmitSettingsPane;
        protected umbraco.uicontrols.PropertyPanel ppMessage;
        protected System.Web.UI.WebControls.TextBox txtMessage;
        protected umbraco.uicontrols.PropertyPanel ppPage;
        protected System.Web.UI.WebControls.PlaceHolder phContentPicker;

        protected umbraco.uicontrols.Pane MandatoryIndicationSettingsPage;
        protected umbraco.uicontrols.PropertyPanel ppMarkFields;
        protected System.Web.UI.WebControls.RadioButton rbMandatoryOnly;
        protected System.Web.UI.WebControls.RadioButton rbOptionalFieldsOnly;
        protected System.Web.UI.WebControls.RadioButton rbNoIndicator;
        protected umbraco.uicontrols.PropertyPanel ppIndicator;
        protected System.Web.UI.WebControls.TextBox txtIndicator;

        protected umbraco.uicontrols.Pane ValidationSettingsPane;
        protected umbraco.uicontrols.PropertyPanel ppRequiredErrorMessage;
        protected System.Web.UI.WebControls.TextBox txtRequiredErrorMessage;
        protected umbraco.uicontrols.PropertyPanel ppInvalidErrorMessage;
        protected System.Web.UI.WebControls.TextBox txtInvalidErrorMessage;
        protected umbraco.uicontrols.PropertyPanel ppShowValidationSummary;
        protected System.Web.UI.WebControls.CheckBox cbShowValidationSummary;
        protected umbraco.uicontrols.PropertyPanel ppHideFieldValidation;
        protected System.Web.UI.WebControls.CheckBox cbHideFieldValidation;

        protected umbraco.uicontrols.Pane StylingSettingsPane;
        protected umbraco.uicontrols.PropertyPanel ppDisableDefaultStylesheet;
        protected System.Web.UI.WebControls.CheckBox cbDisableDefaultStylesheet;

        protected umbraco.uicontrols.Pane RecordStoragePane;
        protected umbraco.uicontrols.PropertyPanel ppStoreRecordslocally;
        protected System.Web.UI.WebControls.CheckBox cbStoreRecordslocally;
        /// <summary>
        /// Built in OnInit, so it exists before Page_Load, btnCreate_Click or any read of
        /// ContentPickerID.
        /// </summary>
        Umbraco.Forms.Core.Controls.ContentPickerWithXpathOption contentPicker;

        protected System.Web.UI.WebControls.PlaceHolder phModals;

        /// <summary>
        /// The picker's client-side id, for page markup or scripts to use.
        /// </summary>
        public string ContentPickerID {
            get { return contentPicker.ClientID; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Only the first request loads anything; on postbacks Page_Load adds no controls.
            if (!Page.IsPostBack)
            {
                // The HttpRequest indexer also searches form fields, cookies and server variables,
                // not only the query string.
                if (Request["guid"] != null)
                {

                    FormStorage cs = new FormStorage();
                    // A value that is not a valid GUID makes new Guid throw.
                    Form f = cs.GetForm(new Guid(Request["guid"]));
                    cs.Dispose();

                    // Two instances of the same editor user control are loaded for one form. This
                    // one renders only the design surface; the second renders only the modals and
                    // sits outside the tabs in phModals.
                    UserControl uc = (UserControl)new UserControl().LoadControl("/usercontrols/umbracoContour/EditForm.ascx");
                    ((EditForm)uc).FormGuid = f.Id;
                    ((EditForm)uc).ControlRenderMode = EditForm.RenderMode.DesignSurfaceOnly;
                    phdesigner.Controls.Add(uc);

                    UserControl modals = (UserControl)new UserControl().LoadControl("/usercontrols/umbracoContour/EditForm.ascx");
                    ((EditForm)modals).FormGuid = f.Id;
                    ((EditForm)modals).ControlRenderMode = EditForm.RenderMode.ModalsOnly;
                    phModals.Controls.Add(modals);

                    LoadFormSettings(f);
                    form_options.Visible = true;
                    createpane.Visible = false;


                    // Selects tab 01, which is Design because OnInit creates it first, and hands
                    // the form id to setFormGuid. The third argument is unquoted, so it names a
                    // client-side variable called after the tab view's ClientID plus _tabs.
                    ScriptManager.RegisterClientScriptBlock(this, GetType(), "setguid", "$(document).ready(function() { setActiveTab('" + form_options.ClientID + "','" + form_options.ClientID + "_tab01'," + form_options.ClientID + "_tabs); setFormGuid('" + f.Id + "'); });", true);
                }
                else
                {
                    // Items keep the order of Config.GetTemplates(). btnCreate_Click relies on
                    // this when it maps the selected index back to a template.
                    foreach (string template in Config.GetTemplates())
                    {
                        formTemplate.Items.Add(new ListItem(template, template));
                    }
                }

            }
            
        }

        /// <summary>
        /// Runs on every request before Page_Load and before posted values are applied. That way
        /// the tab pages and the content picker exist in time to receive view state and form data.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {

            base.OnInit(e);

            umbraco.uicontrols.TabPage t = form_options.NewTabPage("Design");
            t.HasMenu = false;
            // Adding an existing control to a tab page moves it there from its place in the
            // markup.
            t.Controls.Add(phdesigner);

            umbraco.uicontrols.TabPage t2 = form_options.NewTabPage("Settings");
            t2.HasMenu = false;


            //Build our content picker that is used on the form settings dialog through code
            //in oder tp be able to use the external content picker and not the internal one
            contentPicker = new Umbraco.Forms.Core.Controls.ContentPickerWithXpathOption();
            //We must only show the content picker, and not the XPath part of it
            contentPicker.ShowXPath = false;
            // Added during Init on every request, so the picker's posted value is restored on
            // postback.
            phContentPicker.Controls.Add(contentPicker);

            // The Settings tab shows the panes in this order.
            t2.Controls.Add(MainSettingsPane);
            t2.Controls.Add(StylingSettingsPane);
            t2.Controls.Add(MandatoryIndicationSettingsPage);
            t2.Controls.Add(ValidationSettingsPane);
            t2.Controls.Add(SubmitSettingsPane);
            t2.Controls.Add(RecordStoragePane);

        }

        protected void btnCreate_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name does nothing. A non-blank name is stored untrimmed.
            if (txtCreate.Text.Trim().Length > 0)
            {
                Form f = null;
                // Index 0, or no selection (-1), gives a blank form. The item at index n loads
                // GetFormTemplate(n - 1), so index 1 maps to template 0.
                if (formTemplate.SelectedIndex > 0)
                {
                    f = Config.GetFormTemplate(formTemplate.SelectedIndex-1);
                }
                else
                {
                    f = Umbraco.Forms.Core.Form.Create(); // Form alone is Page.Form here

                    // A blank form gets one page holding one field set, both captioned with the
                    // typed name.
                    Core.Page p = Core.Page.CreatePage();
                    p.Caption = txtCreate.Text;

                    FieldSet fs = FieldSet.Create();
                    fs.Caption = txtCreate.Text;

                    p.FieldSets.Add(fs);

                    f.Pages.Add(p);
                }

                f.Name = txtCreate.Text;

                FormStorage cs = new FormStorage();
                
                // The returned form replaces f, so the id used below is that of the stored form.
                f = cs.InsertForm(f, false);
                cs.Dispose();

                // Unlike the guid path in Page_Load, only one editor control is added here, with
                // EditForm's default render mode and no modals control.
                UserControl uc = (UserControl)new UserControl().LoadControl("/usercontrols/umbracoContour/EditForm.ascx");
                ((EditForm)uc).FormGuid = f.Id;
                phdesigner.Controls.Add(uc);
                
                LoadFormSettings(f);
                form_options.Visible = true;
                createpane.Visible = false;

                // Same script as in Page_Load, plus showing the element whose id is button.
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "setguid", "$(document).ready(function() { setActiveTab('" + form_options.ClientID + "','" + form_options.ClientID + "_tab01'," + form_options.ClientID + "_tabs); setFormGuid('" + f.Id + "'); $('#button').show(); });", true);
            }
        }
        /// <summary>
        /// Copies the form's stored settings into the settings controls. It only fills them and
        /// saves nothing.
        /// </summary>
        private void LoadFormSettings(Form f)
        {
            txtName.Text = f.Name;

            cbManualApproval.Checked = f.ManualApproval;
            txtMessage.Text = f.MessageOnSubmit;
            txtInvalidErrorMessage.Text = f.InvalidErrorMessage;
            txtRequiredErrorMessage.Text = f.RequiredErrorMessage;
            cbShowValidationSummary.Checked = f.ShowValidationSummary;
            cbHideFieldValidation.Checked = f.HideFieldValidation;


            // At most one of the three radio buttons is checked. A value that matches none of them
            // leaves all three as they were.
            if (f.FieldIndicationType == Core.Enums.FormFieldIndication.None) rbNoIndicator.Checked = true;
            if (f.FieldIndicationType == Core.Enums.FormFieldIndication.MandatoryOnly) rbMandatoryOnly.Checked = true;
            if (f.FieldIndicationType == Core.Enums.FormFieldIndication.OptionalOnly) rbOptionalFieldsOnly.Checked = true;

            txtIndicator.Text = f.Indicator;

            cbDisableDefaultStylesheet.Checked = f.DisableDefaultStylesheet;

            // Zero is treated as no page chosen, which leaves the picker empty.
            if (f.GoToPageOnSubmit != 0)
            {
                contentPicker.Value = f.GoToPageOnSubmit.ToString();
            }

            cbStoreRecordslocally.Checked = f.StoreRecordsLocally;
            // The record storage pane is only ever made visible, here, when the form has a data
            // source. Otherwise it keeps its markup visibility.
            if (f.DataSource != Guid.Empty)
            {
                RecordStoragePane.Visible = true;
            }

        }

        
    }
    
}
