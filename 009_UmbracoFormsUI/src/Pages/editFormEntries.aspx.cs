/*
 * Builds the entry viewer for the form whose id comes from the "guid" query string. OnInit runs
 * first: it fills the state and time-span filters, which both call the client function
 * FetchRecords on change, and adds export and bug-report menu buttons based on export permission,
 * platform version and beta mode. Page_Load then loads the form and walks its fields to produce
 * column headers, a column show/hide list and per-column render settings as page text. It also
 * turns each registered record-set and record action provider into markup that calls client
 * script. SubmitTestRecords submits three records to one fixed form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.UI.Pages
{
    public class editFormEntries : ContourBasePage
    {
        protected Literal colSettings;
        protected umbraco.uicontrols.UmbracoPanel Panel1;
        protected DropDownList dd_state;
        protected DropDownList dd_timespan;
        protected umbraco.uicontrols.Pane Pane1;
        protected Literal colHeaders;
        protected Literal lt_renderedRSActions;
        protected umbraco.uicontrols.Pane p_toggleColoumns;
        protected Literal lt_columnToggler;
        protected Literal lt_renderedRActions;

        /// <summary>
        /// Holds the loaded form's id as text; it stays empty when no form matches the query string
        /// id.
        /// </summary>
        public string formGuid = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            
            // The Guid constructor throws if the "guid" query value is missing or malformed. The
            // storage is disposed as soon as the form is fetched, and only the returned form
            // object is used below.
            FormStorage fs = new FormStorage();
            Form f = fs.GetForm(new Guid(Request.QueryString["guid"]));
            fs.Dispose();

            // The three literals are cleared first because every loop below appends to them with
            // +=.
            colHeaders.Text = "";
            colSettings.Text = "";
            lt_columnToggler.Text = "";

            if (f != null)
            {
                formGuid = f.Id.ToString();

                // Captions are collected in page, fieldset, field order, so a caption's index is
                // its position among the field columns; the header and toggle loops below rely on
                // this.
                List<string> colls = new List<string>();
                
                foreach (Page p in f.Pages)
                {
                    foreach (FieldSet fs2 in p.FieldSets)
                    {
                        foreach (Field field in fs2.Fields)
                        {
                            //check fieldtype
                            
                           colls.Add(field.Caption);

                            // Each settings fragment begins with a comma so it can follow the
                            // column definitions that precede it in the client-side table setup.
                            // Fields of any other data type still get a header and toggle entry
                            // but add no fragment.
                            switch (field.FieldType.DataType)
                            {
                                case FieldDataType.Text:
                                    colSettings.Text += ", {\"fnRender\": renderString, \"bSortable\": false}"; 
                                    break;

                                case FieldDataType.LongString:
                                     colSettings.Text += ", {\"fnRender\": renderLongString, \"bSortable\": false}"; 
                                   break;

                                case FieldDataType.Integer:
                                     colSettings.Text += ", {\"fnRender\": renderInteger, \"bSortable\": false}"; 
                                   break;

                                case FieldDataType.Date:
                                   colSettings.Text += ", {\"fnRender\": renderDate, \"bSortable\": false}"; 
                                   break;

                                case FieldDataType.Boolean:
                                    colSettings.Text += ", {\"fnRender\": renderBoolean, \"bSortable\": false}"; 
                                   break;

                                default:
                                    break;

                            }
                            
                        }
                    }
                }
                if (colls.Any())
                {
                    // Integer division spreads the width evenly and rounds down: 3 fields give 33%
                    // each, and 7 give 14%. The Any check above keeps Count from being zero here.
                    int colwidth = 100 / colls.Count();
                    for (int i = 0; i < colls.Count; i++)
                    {
                        colHeaders.Text += "<th width='" + colwidth.ToString() + "%'>" + HttpUtility.HtmlEncode(colls.ElementAt(i)) + "</th>";
                        // Toggle indices start at 5, so the first field column is table column 5.
                        // For example, the third caption (i = 2) calls fnShowHide(7, this).
                        lt_columnToggler.Text += string.Format("<li><a href='javascript:void(0);'  onclick='fnShowHide({0},this);'>{1}</a></li>", i + 5, HttpUtility.HtmlEncode(colls.ElementAt(i)));
                    }
                }
               
                lt_renderedRSActions.Text = "";
                //put the record set actions in a dropdown
                foreach (RecordsetActionType rsa in RecordsetActionTypeProviderCollection.Instance.GetProviders())
                {
                    // Builds a format string whose {0} is filled with the provider Id below. A
                    // provider needing confirmation passes true and its message, as in
                    // ExecuteRecordSetAction('id',true,'message'). A provider with settings opens
                    // its settings dialog instead, and a non-empty JsAction replaces both.
                    string jsAction = "ExecuteRecordSetAction('{0}'" + (rsa.NeedsConfirm ? ",true,'" + rsa.ConfirmMessage + "'" : "") + ")";
                    if (rsa.HasSettings())
                        jsAction = "ShowRecordSetActionSettingsDialog('{0}')";

                    if (!String.IsNullOrEmpty(rsa.JsAction))
                        jsAction = rsa.JsAction;
                    jsAction = string.Format(jsAction, rsa.Id);
                    lt_renderedRSActions.Text += string.Format("<option value=\"{0}\">{1}</option>", jsAction, rsa.Name);
                }


                lt_renderedRActions.Text = "";
                foreach (RecordActionType ra in RecordActionTypeProviderCollection.Instance.GetProviders())
                {
                    string jsAction = "ExecuteRecordAction('{0}'" + (ra.NeedsConfirm ? ",true,'" + ra.ConfirmMessage + "'" : "") + ")";
                    if (ra.HasSettings())
                        jsAction = "ShowRecordActionSettingsDialog('{0}')";

                    if (!String.IsNullOrEmpty(ra.JsAction))
                        jsAction = ra.JsAction;

                    jsAction = string.Format(jsAction, ra.Id);

                    // Each record action becomes a list item that runs its script on click. A
                    // background-image style is added only when Icon differs from the empty
                    // string.
                    lt_renderedRActions.Text += string.Format("<li onclick=\"javascript:{0};\" {2}><div>{1}</div></li>", jsAction, ra.Name, ra.Icon != String.Empty ? string.Format("style=\"background-image: url('images/RecordViewerIcons/{0}')\"", ra.Icon) : "");
                }
            }
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit (e);
            // Every form state except Deleted is offered, with Submitted preselected.
            foreach (FormState state in Enum.GetValues(typeof(FormState)))
            {
                if (state!=FormState.Deleted)
                    dd_state.Items.Add(new ListItem(state.ToString()));
            }
            dd_state.SelectedValue = FormState.Submitted.ToString();
            dd_state.Attributes.Add("onchange", "FetchRecords();");

            // Each option's value is a cutoff timestamp: the time of this request minus the span,
            // written by DateTime.ToString in the current culture. Month, Year and Decade count
            // 30, 365 and 3650 days; index 1 below makes "24 hours" the default.
            dd_timespan.Items.Add(new ListItem("hour", DateTime.Now.Subtract(new TimeSpan(1, 0, 0)).ToString()));
            dd_timespan.Items.Add(new ListItem("24 hours", DateTime.Now.Subtract(new TimeSpan(24, 0, 0)).ToString()));
            dd_timespan.Items.Add(new ListItem("48 hours", DateTime.Now.Subtract(new TimeSpan(48, 0, 0)).ToString()));
            dd_timespan.Items.Add(new ListItem("Week", DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0)).ToString()));
            dd_timespan.Items.Add(new ListItem("Month", DateTime.Now.Subtract(new TimeSpan(30, 0, 0, 0)).ToString()));
            dd_timespan.Items.Add(new ListItem("Year", DateTime.Now.Subtract(new TimeSpan(365, 0, 0, 0)).ToString()));
            dd_timespan.Items.Add(new ListItem("Decade", DateTime.Now.Subtract(new TimeSpan(3650, 0, 0, 0)).ToString()));

            dd_timespan.SelectedIndex = 1;
            dd_timespan.Attributes.Add("onchange", "FetchRecords();");

            // The "guid" query value is parsed again here, so a missing or malformed id already
            // throws during OnInit.
            if (Security.CanCurrentUserExport(new Guid(Request.QueryString["guid"])))
            {
                // Older platform versions get an image button in the panel menu; version 7 or
                // newer gets a plain button placed in the menu's first child control. Both open
                // the export dialog client-side and return false, so no postback occurs.
                if (!CompatibilityHelper.IsVersion7OrNewer)
                {
                    ImageButton ib = Panel1.Menu.NewImageButton();
                    ib.ID = "export";
                    ib.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_export.gif";
                    ib.AlternateText = "Export";
                    ib.ToolTip = "Export";
                    ib.OnClientClick = "ShowExportFormEntriesDialog();return false;";
                }
                else
                {
                    Button btn = new Button();
                    btn.CssClass = "btn";
                    btn.OnClientClick = "ShowExportFormEntriesDialog();return false;";
                    btn.Text = "Export all";
                    btn.ToolTip = "Export all";
                    Panel1.Menu.Controls[0].Controls.Add(btn);
                }
            }
            else
            {
                //no export icon but the menu is already create, so let's disable it
                if (!Config.IsInBeta())
                {
                    // Without export rights the menu is hidden, except in beta mode, where the
                    // bug-report button below still needs it.
                    Panel1.hasMenu = false;
                }
                
            }

            if (Config.IsInBeta())
            {
                ImageButton ib = Panel1.Menu.NewImageButton();
                ib.ID = "bugreport";
                ib.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_bug.gif";
                ib.ToolTip = "report bug";
                ib.OnClientClick = "window.open('http://support.example/contour-bug-submission');return false;";
            }
        }

        /// <summary>
        /// Loads one form by a fixed id and submits three records to it, each through its own
        /// RecordService that is opened, submitted and disposed.
        /// </summary>
        protected void SubmitTestRecords(object sender, EventArgs e)
        {
            FormStorage cs = new FormStorage();
            Form f = cs.GetForm(new Guid("66b193f8-1060-4344-8a53-3aaa7f45422b"));
            cs.Dispose();

            for (int i = 0; i < 3; i++)
            {
                RecordService rs = new RecordService(f, true);
                rs.Open(true);
                rs.Submit();
                rs.Dispose();
            }
        }
    }
}
