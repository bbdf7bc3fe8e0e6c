/*
 * Lets a user fill in the settings of one record action and run it, either on a single record or,
 * when a comma-separated list of record ids is given, on all of them through a recordset action.
 * Page_Load reads the ids from the query string, looks up the provider and builds one input
 * control per provider setting, keeping each setting's FieldSettingType in actionSettings under
 * its key. Button1_Click turns those into a string dictionary, loads the records, hands both to
 * the provider, and then either closes the parent dialog or shows an error. Page_Load rebuilds all
 * of this on every request, postbacks included, so the click handler finds the provider, ids and
 * settings it needs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;
using Feedback = umbraco.uicontrols.Feedback;
using System.Web.UI.HtmlControls;
using umbraco.uicontrols;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.UI.Usercontrols;

namespace Umbraco.Forms.UI.Dialogs
{
    public partial class executeRecordAction : System.Web.UI.Page
    {
        protected umbraco.uicontrols.Feedback fb;
        protected System.Web.UI.WebControls.PlaceHolder placeholder;
        protected umbraco.uicontrols.Pane settingsHolder;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected System.Web.UI.WebControls.Button Button1;

        /// <summary>
        /// Only the one that matches the request is set: rsat when a records list was given, rat
        /// otherwise. Button1_Click picks between them by recordSetAction.
        /// </summary>
        RecordActionType rat;
        RecordsetActionType rsat;

        Guid action;
        Guid record;
        /// <summary>
        /// Stays null unless the records query value is non-empty.
        /// </summary>
        List<Guid> records;

        Guid form;

        Dictionary<string, FieldSettingType> actionSettings = new Dictionary<string, FieldSettingType>();
        private bool recordSetAction = false;
    
        /// <summary>
        /// There is no IsPostBack check, and none can be added: this runs before Button1_Click on
        /// the postback, and the provider fields, ids and actionSettings live for one request only.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            //retrieve action id, and record id
            action = new Guid(Request.QueryString["action"]);
            // The single record id is optional. Without it record stays Guid.Empty, which is the
            // case for recordset calls.
            if(!String.IsNullOrEmpty(Request.QueryString["record"]))
				record = new Guid(Request.QueryString["record"]);
            // action and form are required. new Guid throws when either value is missing or is not
            // a valid GUID.
            form = new Guid(Request.QueryString["form"]);
            //retrieve form and record
            FormStorage fs = new FormStorage();
            Form f = fs.GetForm(form);
            fs.Dispose();
            
            string recordsString = Request.QueryString["records"];
            // A non-empty records value chooses the recordset path even if a record id is also
            // present.
            if (!String.IsNullOrEmpty(recordsString))
            {
                records = new List<Guid>();
                recordSetAction = true;
                foreach (string recordIdString in recordsString.Split(','))
                {
                    // Empty pieces are skipped, so "a,b," yields two ids. A malformed piece makes
                    // new Guid throw.
                    if (!String.IsNullOrEmpty(recordIdString)) records.Add(new Guid(recordIdString));
                }
                LoadSettings(action, f);
            }
            else
            {
                LoadSingleActionSettings(action, f);
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            RecordActionStatus status;
            Dictionary<string, string> settings = new Dictionary<string, string>();
            //Compile setting and value into dictionary
            foreach (KeyValuePair<string, FieldSettingType> setting in actionSettings)
            {
                // Each value is read from the same FieldSettingType instance that rendered the
                // setting's control in Page_Load.
                settings.Add(setting.Key, setting.Value.Value);
            }

            //setup and call WF method
            FormStorage fs = new FormStorage();
            // The form is loaded again here because Page_Load keeps only its id.
            Form form = fs.GetForm(this.form);
            fs.Dispose();
           
            RecordStorage rs = new RecordStorage();

            if (recordSetAction)
            {
                List<Record> rcds = new List<Record>();
                // Makes one GetRecord call per id, keeping the order of the records query value.
                foreach (Guid r in records) rcds.Add(rs.GetRecord(r));
                rsat.LoadSettings(settings);
                status = rsat.Execute(rcds, form);
            }
            else
            {
                Record rcd = rs.GetRecord(record);
                rat.LoadSettings(settings);
                status = rat.Execute(rcd, form);
            }

            //anaylse result
            if (status == RecordActionStatus.Complete)
            {
                // On success the dialog is closed through a function on the parent window, which
                // is passed true.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "closedialog", "parent.CloseRecordActionSettingsDialog(true);", true);
            }
            else
            {
                fb.type = Feedback.feedbacktype.error;
                fb.Text = "This action could not be performed on this record. Please check your umbraco log files for more information";
            }
            // Reached only after execution; an exception thrown by the provider skips this
            // Dispose.
            rs.Dispose();
        }

        /// <summary>
        /// Builds the settings UI for a recordset action. It shows a pane titled with the provider
        /// name and a description panel, then adds one labelled panel per setting whose input
        /// control comes from that setting's field type.
        /// </summary>
        protected void LoadSettings(Guid action, Form form)
        {
            rsat = RecordsetActionTypeProviderCollection.Instance.GetProvider(action);
          
            PlaceHolder1.Controls.Clear();
            settingsHolder.Visible = true;
            settingsHolder.Text = rsat.Name;
            PlaceHolder1.Visible = true;

            PropertyPanel pdescp = new PropertyPanel();
            pdescp.ID = "recordDescription_panel";
            Literal lDescp = new Literal();
            lDescp.ID = "RecordDescription";
            // A Literal emits its Text as-is, so any markup in the description is rendered.
            lDescp.Text = "<em>" + rsat.Description + "</em>";
            pdescp.Text = "Description";
            pdescp.Controls.Add(lDescp);
            PlaceHolder1.Controls.Add(pdescp);
                
            foreach(KeyValuePair<string, Setting> setting in rsat.Settings())
            {
                FieldSettingType fieldType = setting.Value.GetFieldSettingType();
                // Dictionary.Add throws on a key that is already present, so setting keys must be
                // unique within one request.
                actionSettings.Add(setting.Key, fieldType);

                PropertyPanel p = new PropertyPanel();
                p.Text = setting.Value.GetName();
                p.Text = p.Text + "<br/><small>" + setting.Value.description + "</small>";
                p.Controls.Add(fieldType.RenderControl(setting.Value, form));
                PlaceHolder1.Controls.Add(p);

            }

           

        }

        /// <summary>
        /// Follows the same steps as LoadSettings but for a single-record action provider, which it
        /// stores in rat. A change to one of these two methods usually belongs in the other too.
        /// </summary>
        protected void LoadSingleActionSettings(Guid action, Form form)
        {
            rat = RecordActionTypeProviderCollection.Instance.GetProvider(action);

            PlaceHolder1.Controls.Clear();
            settingsHolder.Visible = true;
            settingsHolder.Text = rat.Name;
            PlaceHolder1.Visible = true;

            PropertyPanel pdescp = new PropertyPanel();
            pdescp.ID = "recordDescription_panel";
            Literal lDescp = new Literal();
            lDescp.ID = "RecordDescription";
            lDescp.Text = "<em>" + rat.Description + "</em>";
            pdescp.Text = "Description";
            pdescp.Controls.Add(lDescp);
            PlaceHolder1.Controls.Add(pdescp);

            foreach (KeyValuePair<string, Setting> setting in rat.Settings())
            {
                FieldSettingType fieldType = setting.Value.GetFieldSettingType();
                actionSettings.Add(setting.Key, fieldType);

                PropertyPanel p = new PropertyPanel();
                p.Text = setting.Value.GetName();
                p.Text = p.Text + "<br/><small>" + setting.Value.description + "</small>";
                p.Controls.Add(fieldType.RenderControl(setting.Value, form));
                PlaceHolder1.Controls.Add(p);

            }



        }
    }       
}
