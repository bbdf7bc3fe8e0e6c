/*
 * Offers a download of a form's stored entries in a format chosen from the registered export
 * providers. Page_Load loads the form named by the guid query value and fills the provider
 * dropdown on the first request. On every request where a provider is selected, it rebuilds that
 * provider's setting controls through LoadSettings and records each setting's FieldSettingType in
 * eSettings. Export passes the collected values to the provider and produces the file text, either
 * from an XML view of the records or from the form itself. ServeExport then writes that text as an
 * attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core.Attributes;
using umbraco.uicontrols;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using umbraco;
using System.Xml;
using Umbraco.Forms.UI.Usercontrols;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.UI.Pages;

namespace Umbraco.Forms.UI.Dialogs
{
    /// <summary>
    /// Summary description for export.
    /// </summary>
    public partial class exportFormEntriesDialog : ContourBasePage
    {
        protected umbraco.uicontrols.UmbracoPanel Panel1;
        protected umbraco.uicontrols.Pane pane1;
        protected umbraco.uicontrols.PropertyPanel paneExportType;
        protected System.Web.UI.WebControls.DropDownList dd_exportTypes;
        protected umbraco.uicontrols.Pane paneAddSettings;
        protected System.Web.UI.WebControls.Literal lt_export_description;
        protected System.Web.UI.WebControls.PlaceHolder ph_Settings;
        protected System.Web.UI.WebControls.Button bt_export;

        private Dictionary<string, FieldSettingType> eSettings = new Dictionary<string, FieldSettingType>();
        /// <summary>
        /// A new page object serves each request, so this starts as Guid.Empty every time and the
        /// first LoadSettings call of a request clears eSettings.
        /// </summary>
        private Guid m_currentExportType = Guid.Empty;

        ExportType et;
        Form form;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            //retrieve action id, and record id
            Guid form = new Guid(Request.QueryString["guid"]);
            //retrieve form and record
            FormStorage fs = new FormStorage();
            this.form = fs.GetForm(form);
            fs.Dispose();

            // An unknown guid leaves the page with an empty dropdown and no settings.
            if (this.form != null)
            {
                // List items are added once; on postbacks the dropdown restores them from its view
                // state.
                if (!IsPostBack)
                {
                    //List providers in a dropdown
                    this.dd_exportTypes.Items.Add(new ListItem("Choose", ""));
                    foreach (ExportType exportType in ExportTypeProviderCollection.Instance.GetProviders())
                    {
                        this.dd_exportTypes.Items.Add(new ListItem(exportType.Name, exportType.Id.ToString()));
                    }

                }

                // The empty value belongs to the Choose item, and any other value is a provider
                // id. Settings are therefore rebuilt on each postback, so Export can read their
                // posted values.
                if (this.dd_exportTypes.SelectedValue != "")
                {
                    LoadSettings(this.form);
                }
                else
                    this.paneAddSettings.Visible = false;
            }
        }

        protected void LoadSettings(Form form)
        {
            //actual loading of setting similar to Workflow setting load in edit workflow dialog... 
            Guid id = new Guid(this.dd_exportTypes.SelectedValue);
            this.et = ExportTypeProviderCollection.Instance.GetProvider(id);
            this.lt_export_description.Text = this.et.Description;
            this.ph_Settings.Controls.Clear();
            // When id differs from the stored type, old settings are dropped before new ones are
            // added. This is always the case on the first call of a request.
            if (id != m_currentExportType)
            {
                this.eSettings.Clear();
                this.m_currentExportType = id;
            }

            foreach (KeyValuePair<string, Setting> setting in et.Settings())
            {
                FieldSettingType fieldType = setting.Value.GetFieldSettingType();
                this.eSettings.Add(setting.Key, fieldType);

                PropertyPanel p = new PropertyPanel();
                // The fixed IDs come from the key: key X gives panel X_panel and input X. This
                // keeps each input matched to its posted value across postbacks.
                p.ID = setting.Key + "_panel";
                p.Text = setting.Value.GetName();
                p.Text = p.Text + "<br/><small>" + setting.Value.description + "</small>";
                WebControl c = fieldType.RenderControl(setting.Value, form);
                c.CssClass = "propertyFormInput";
                c.ID = setting.Key;
                p.Controls.Add(c);
                this.ph_Settings.Controls.Add(p);
            }
            this.paneAddSettings.Visible = true;
        }

        protected void Export(object sender, EventArgs e)
        {
            if (this.dd_exportTypes.SelectedValue != "")
            {
                // Values are stored as object here, taken from the FieldSettingType instances kept
                // by LoadSettings.
                Dictionary<string, object> settings = new Dictionary<string, object>();
                foreach (KeyValuePair<string, FieldSettingType> entry in eSettings)
                {
                    settings.Add(entry.Key, entry.Value.Value);
                }
                
                et.LoadSettings(settings);
                string result = "";
                System.Reflection.MethodInfo exportMethod = et.GetType().GetMethod("Export");
                // DeclaringType equals the provider's own type only when that class itself
                // declares a public Export, not when it merely inherits one. That test chooses
                // between the XML records path and ExportForm.
                if (exportMethod != null && exportMethod.DeclaringType == et.GetType())
                {
                    //if overriden method exists, use xml document
                    RecordsViewer rec = new RecordsViewer();
                    XmlDocument doc = new XmlDocument();
                    // The records are written as XML nodes that belong to doc.
                    var xmlRecords = rec.GetXmlRecords(form, doc);
                    rec.Dispose();
                    result = et.Export(xmlRecords);
                }
                else
                    //if not, default to form
                    result = et.ExportForm(form);
                // The name is the form name, an underscore, the culture-dependent short date with
                // its slashes removed (d/m/yyyy becomes dmyyyy), then _export. and the provider's
                // FileExtension.
                ServeExport(result, form.Name + "_" + DateTime.Now.ToShortDateString().Replace("/", "") + "_export." + et.FileExtension);
            }
        }

        /// <summary>
        /// Sends result as a UTF-8 attachment. Content-Length is the byte count, not the character
        /// count, so a two-byte character such as é counts twice. Response.Close ends the
        /// connection after the flush, so nothing else of the page is sent.
        /// </summary>
        protected void ServeExport(string result, string filename)
        {
            //taken from  http://msdn.microsoft.com/en-us/library/system.web.httpresponse.addheader.aspx
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(result);
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", "attachment; filename=\"" + filename + "\"");
            Response.AddHeader("Content-Length", bytes.Length.ToString());
            Response.OutputStream.Write(bytes, 0, bytes.Length);
            Response.Flush();
            Response.Close();
        }
    }
}
