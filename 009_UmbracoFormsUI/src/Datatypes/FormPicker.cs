/*
 * Form picker property editor. The data type hands out a hidden-field editor that stores the
 * chosen form's GUID, and a prevalue editor whose single checkbox can hide the create button. The
 * editor renders the current form's name plus buttons that open the choose and create dialogs.
 * Client script named after the control's ClientID writes a dialog's result into the hidden field
 * and fetches the form name through a web service. The prevalue editor keeps its setting as one
 * row in the prevalues table, and the data type reads it when it first builds the editor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using umbraco.interfaces;
using System.Web.UI.WebControls;
using System.Web.UI;
using umbraco.cms.businesslogic.datatype;
using umbraco.DataLayer;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.UI.Datatypes {
    public class FormPickerDataEditor : HiddenField, IDataEditor
    {
        private IData _data;
        private bool _disableCreate;

        public FormPickerDataEditor(
            IData Data,
            string Configuration)
        {
            _data = Data;
            // True only when the stored configuration equals "True", the text bool.ToString gives
            // for a checked box. Any other value, including empty, leaves create enabled.
            _disableCreate = (Configuration == true.ToString());
        }

        public virtual bool TreatAsRichTextEditor { get { return false; } }
        public bool ShowLabel { get { return true; } }

        public Control Editor { get { return this; } }

        public void Save()
        {
            // Blank or whitespace values are stored as null rather than as empty text.
            if (this.Value.Trim() != "") this._data.Value = this.Value; else this._data.Value = null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Every picker uses the same key and page type, so the modal scripts are registered
            // once per page however many pickers it holds.
            this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "subModal", @"<script type=""text/javascript"" src=""" + umbraco.GlobalSettings.Path + @"/js/submodal/common.js""></script><script type=""text/javascript"" src=""" + umbraco.GlobalSettings.Path + @"/js/submodal/subModal.js""></script><link href=""" + umbraco.GlobalSettings.Path + @"/js/submodal/subModal.css"" type=""text/css"" rel=""stylesheet""></link>");
            Umbraco.Forms.UI.Webservices.AjaxHelpers.EnsureFormCalls(this.Page);

            // Seeds the field from saved data during init. On a postback, the posted value loaded
            // later in the page cycle replaces it.
            if (this._data != null && this._data.Value != null && !string.IsNullOrEmpty(this._data.Value.ToString()))
            {
                this.Value = this._data.Value.ToString();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The base render writes the hidden input that carries the form id.
            base.Render(writer);

            // Load form
            string formlabel = "No form selected";
            string deleteLink = " &nbsp; <a href=\"javascript:" + this.ClientID + "_clear();\" style=\"color: red\">" + umbraco.ui.Text("delete") + "</a> &nbsp; ";
            // Any failure here, such as a value that isn't a GUID or a form that no longer exists,
            // is swallowed and leaves the "No form selected" label.
            try
            {
                if (this.Value.Trim() != "")
                {
                    FormStorage fd = new FormStorage();
                    Core.Form f = fd.GetForm(new Guid(this.Value.Trim()));
                    fd.Dispose();
                    // The form name is HTML-encoded before it goes into the markup.
                    formlabel = "<strong>" + System.Web.HttpUtility.HtmlEncode(f.Name) + "</strong>";
                }

            }
            catch { }

            // Choose dialog
            string chooseDialog = "";
            // Installs older than 4.5 use the showPopWin popup. Newer ones use the client
            // manager's modal window, which calls back with the dialog result.
            if (!CompatibilityHelper.IsVersion4dot5OrNewer)
            {
                chooseDialog = "\nshowPopWin('" + umbraco.GlobalSettings.Path + "/plugins/umbracoContour/formPickerChooseFormDialog.aspx', 500, 530, " + this.ClientID + "_saveId)";
            }
            else
            {
                chooseDialog = "UmbClientMgr.openModalWindow('" + this.ResolveUrl(umbraco.GlobalSettings.Path) + "/plugins/umbracoContour/formPickerChooseFormDialog.aspx','Choose form',true,500,530,0,0,['#cancelbutton'], function(e) {" + this.ClientID + "_saveId(e); });";
            }

            // Create dialog
            string createDialog = "";
            if (!CompatibilityHelper.IsVersion4dot5OrNewer)
            {
                createDialog = "\nshowPopWin('" + umbraco.GlobalSettings.Path + "/plugins/umbracoContour/formPickerCreateFormDialog.aspx', 670, 530, " + this.ClientID + "_saveId)";
            }
            else
            {
                createDialog = "UmbClientMgr.openModalWindow('" + this.ResolveUrl(umbraco.GlobalSettings.Path) + "/plugins/umbracoContour/formPickerCreateFormDialog.aspx','Create form',true,670,530,0,0,['#cancelbutton'], function(e) {" + this.ClientID + "_saveId(e); });";
            }

            // Register scripts	
            string dialog = @"function " + this.ClientID + @"_chooseId() {" + chooseDialog + @"
}function " + this.ClientID + @"_createId() {" + createDialog + @"
}
function " + this.ClientID + @"_saveId(treePicker) {" + (CompatibilityHelper.IsVersion4dot5OrNewer ? @" if (treePicker.outVal) {" : "") + @"
setTimeout('" + this.ClientID + @"_saveIdDo(""' + treePicker " + (CompatibilityHelper.IsVersion4dot5OrNewer ? ".outVal" : "") + @" + '"")', 200);" + (CompatibilityHelper.IsVersion4dot5OrNewer ? "}" : "") + @"
}
function " + this.ClientID + @"_saveIdDo(treePicker) {
if (treePicker != undefined) {
document.getElementById(""" + this.ClientID + @""").value = treePicker;
if (treePicker != '') {
UmbracoContour.Webservices.Forms.GetFormName(treePicker, " + this.ClientID + @"_updateContentTitle);
}				
}
}			
function " + this.ClientID + @"_updateContentTitle(retVal) {
document.getElementById(""" + this.ClientID + @"_title"").innerHTML = ""<strong>"" + retVal.replace(/&/g, '&amp;').replace(/</g, '&lt;') + ""</strong>" + deleteLink.Replace("\"", "\\\"") + @""";
}
function " + this.ClientID + @"_clear() {
document.getElementById(""" + this.ClientID + @"_title"").innerHTML = ""No form selected"";
document.getElementById(""" + this.ClientID + @""").value = """";
}";

            // Register script to page, or if AJAX, to script manager
            try
            {
                // The script's functions are prefixed with this ClientID, so several pickers can
                // share a page. On 4.5 or newer, the save callback acts only when the dialog
                // returned an outVal. The save is delayed 200 ms, then sets the hidden field and
                // asks the web service for the name to refresh the title. During an async postback
                // the block goes through ScriptManager. With no ScriptManager on the page,
                // GetCurrent returns null, the dereference throws, and the catch registers a
                // normal startup script instead.
                if (System.Web.UI.ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
                    System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), this.ClientID + "_chooseId", dialog, true);
                else
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), this.ClientID + "_chooseId", dialog, true);
            }
            catch
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), this.ClientID + "_chooseId", dialog, true);
            }

            // Cleared only after the script was built. The script's title updates still include
            // the delete link, while the initial markup omits it when no form is set.
            if (this.Value.Trim() == "") deleteLink = "";

            // Button to create form
            string createButton = "<input type='submit' onclick=\"" + ClientID + "_createId();return false;\" value='Create form'/> &nbsp;";
            // The create button is dropped when the data type disables it, and also when the
            // current user can't manage forms.
            if (_disableCreate)
                createButton = string.Empty;

            if (!(Security.CanCurrentUserManageForms()))
            {
                createButton = string.Empty;
            }

            // Render editor
            writer.WriteLine(@"<span id=""" + this.ClientID + @"_title"">" + formlabel + deleteLink + @"</span> <div style='padding-top: 5px'> " + createButton + @" <input type='submit' onclick=""" + ClientID + @"_chooseId();return false;"" value='Choose existing' /> &nbsp; </div>");
        }
    }

    /// <summary>
    /// Data type that lazily creates its data, editor and prevalue editor once per instance and
    /// then reuses them.
    /// </summary>
    public class FormPickerDatatype : BaseDataType, IDataType
    {

        private IDataEditor _Editor;
        IData _baseData;
        IDataPrevalue _prevalueeditor;

        public override IDataEditor DataEditor
        {
            get
            {
                // The editor receives the configuration as read on first access. A later change to
                // the setting does not reach an editor that was already built.
                if (_Editor == null)
                    _Editor = new FormPickerDataEditor(Data, ((FormPickerPrevalueEditor)PrevalueEditor).Configuration);
                return _Editor;
            }
        }

        public override IData Data
        {
            get
            {
                if (_baseData == null)
                    _baseData = new DefaultData(this);
                return _baseData;
            }

        }

        public override System.Guid Id
        {
            get
            {
                // The same fixed GUID is returned for every instance as this data type's identity.
                return new Guid("60A73E32-C48D-11DE-B452-FC9F55D89593");
            }
        }

        public override string DataTypeName
        {
            get
            {
                return "Form Picker";
            }
        }

        public override IDataPrevalue PrevalueEditor
        {
            get
            {
                if (_prevalueeditor == null)
                    _prevalueeditor = new FormPickerPrevalueEditor(this);
                return _prevalueeditor;
            }
        }
    }

    /// <summary>
    /// Prevalue editor with one checkbox, stored as the text "True" or "False".
    /// </summary>
    public class FormPickerPrevalueEditor : PlaceHolder, IDataPrevalue
    {
        private BaseDataType _datatype;
        private CheckBox _cbDisableCreate;

        public FormPickerPrevalueEditor(BaseDataType DataType)
        {
            _datatype = DataType;
            // Built in the constructor, so the checkbox exists before the load, save and render
            // steps touch it.
            setupChildControls();
        }

        private void setupChildControls()
        {
            _cbDisableCreate = new CheckBox();
            _cbDisableCreate.ID = "DisableCreate";
            this.Controls.Add(_cbDisableCreate);
        }

        public Control Editor
        {
            get { return this; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Runs only on the first load, and only when a value is stored. Otherwise the checkbox
            // keeps its default or posted state.
            if (!Page.IsPostBack)
            {
                if (Configuration.Length > 0)
                    _cbDisableCreate.Checked = (Configuration == true.ToString());
            }

        }

        public void Save()
        {
            // Sets the data type's storage type to nvarchar, which suits the GUID string the
            // editor saves.
            _datatype.DBType = umbraco.cms.businesslogic.datatype.DBTypes.Nvarchar;

            // Replaces rather than updates: every row for this definition is deleted, then one row
            // is inserted with sort order 0 and an empty alias, so Configuration reads back a
            // single value.
            string configValue = _cbDisableCreate.Checked.ToString();

            // Remove existing for DataTypeDefinition and insert a new row
            SqlHelper.ExecuteNonQuery("delete from cmsDataTypePreValues where datatypenodeid = @dtdefid",
               SqlHelper.CreateParameter("@dtdefid", _datatype.DataTypeDefinitionId));
            SqlHelper.ExecuteNonQuery("insert into cmsDataTypePreValues (datatypenodeid,[value],sortorder,alias) values (@dtdefid,@value,0,'')",
                SqlHelper.CreateParameter("@dtdefid", _datatype.DataTypeDefinitionId),
                SqlHelper.CreateParameter("@value", configValue));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(@"<table>");
            writer.Write("<tr><th>Disable create option:</th><td>");
            _cbDisableCreate.RenderControl(writer);
            writer.Write("</td></tr>");
            writer.Write("</table>");
        }

        public string Configuration
        {
            get
            {
                // ExecuteScalar returns the first row's value. With no row the result is an empty
                // string, which OnLoad treats as no setting and the editor treats as create
                // enabled.
                var prevalue = SqlHelper.ExecuteScalar<object>(
                                        "select value from cmsDataTypePreValues where datatypenodeid = @datatypenodeid",
                                        SqlHelper.CreateParameter("@datatypenodeid", _datatype.DataTypeDefinitionId));
                if (prevalue != null)
                    return prevalue.ToString();
                else
                    return "";
            }
        }

        public static ISqlHelper SqlHelper
        {
            // Uses the application's shared SQL helper for both reading and saving the setting.
            get { return umbraco.BusinessLogic.Application.SqlHelper; }
        }
    }
}
