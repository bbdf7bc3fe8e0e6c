/*
 * Multi-step wizard that builds a new form from a data source named by the guid query value.
 * OnInit runs on every request, loads the data source and its available fields, and builds
 * controls for each field: a field-type dropdown with a hidden default-value textbox, and, for
 * foreign keys that offer prevalue value fields, a value-field dropdown. Step 1 picks fields, step
 * 2 picks value fields for the selected foreign keys, and the final step picks field types,
 * preselected by data type. btnCreate_Click then saves a form with one page and one fieldset,
 * stores a mapping for each selected field and opens the form editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.UI.Dialogs
{
    public class createFormFromDataSourceDialog : Pages.ContourBasePage
    {
        /// <summary>
        /// Replaced in OnInit by the data source's fields. Checkbox items carry each key as a
        /// string, and every handler looks entries up by that string, so a lookup finds only
        /// entries whose keys are those same strings.
        /// </summary>
        Dictionary<object, FormDataSourceField> dsFields = new Dictionary<object, FormDataSourceField>();
        /// <summary>
        /// Reloaded in OnInit on every request, and btnCreate_Click reads its Id.
        /// </summary>
        FormDataSource ds;

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected Panel pnlStep1;
        protected TextBox txtName;
        protected CheckBoxList cblFields;
        protected Button Button1;
        protected Panel pnlStep2;
        protected PlaceHolder phForeigKeys;
        protected Button Button3;
        protected Button Button2;
        protected Panel pnlFinal;
        protected UpdatePanel UpdatePanel1;
        protected PlaceHolder phTypeSelect;
        protected Button Button4;
        protected Button btnCreate;

        /// <summary>
        /// OnInit has already filled dsFields when this runs. Protected fields are not offered, and
        /// mandatory ones appear checked and disabled.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!Page.IsPostBack)
            {

                foreach (var dsField in dsFields)
                {
                    var field = dsField.Value;
                    if (!field.IsProtected)
                    {
                        var li = new ListItem(dsField.Value.Name, dsField.Key.ToString());
                        if (field.IsMandatory)
                        {
                            li.Selected = true;
                            li.Enabled = false;
                        }
                        cblFields.Items.Add(li);
                    }
                }
            }
        }

        protected void cancelClick(object sender, EventArgs e)
        {
            Response.Redirect("editDataSource.aspx?guid=" + Request["guid"]);
        }

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamic controls exist before view
        /// state and posted values are applied and their change handlers are wired in time. A
        /// missing or malformed guid makes the Guid constructor throw.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var guid = new Guid(Request["guid"]);

            var dss = new DataSourceStorage();

            ds = dss.GetDataSource(guid);
            ds.Type.LoadSettings(ds);
            // Fields are read only after LoadSettings has given the type this data source.
            dsFields = ds.Type.GetAvailableFields();
            dss.Dispose();

            txtName.Text = ds.Name + " form";

            foreach (var dsField in dsFields)
            {
                var field = dsField.Value;
                if (!field.IsProtected)
                {

                    var p = new Panel();
                    // Each ID is the field key with a fixed prefix: p, dd and default here, pv and
                    // ddv below. ShowFinalStep, btnCreate_Click, Button1_Click and
                    // ddType_SelectedIndexChanged find controls by rebuilding these strings, so a
                    // change to a prefix must be made in every one of them.
                    p.ID = "p" + field.Key.ToString();
                    p.CssClass = "propertyItem";

                    p.Controls.Add(new LiteralControl("<div class=\"propertyItemheader\">" + field.Name + "<br/><small>select form fieldtype</small></div> <div class=\"propertyItemContent\">"));

                    var dd = new DropDownList();
                    dd.ID = "dd" + field.Key.ToString();
                    dd.CssClass = "propertyFormInput";
                    // Two values are special. The empty Choose value makes btnCreate_Click fall
                    // back to the default string field type. The trailing default value stores the
                    // textbox text in the mapping instead of creating a field.
                    dd.Items.Add(new ListItem("Choose", ""));
                    // Posts back on change so ddType_SelectedIndexChanged can show or hide the
                    // default-value textbox.
                    dd.AutoPostBack = true;
                    dd.SelectedIndexChanged += new EventHandler(ddType_SelectedIndexChanged);
                    foreach (var t in FieldTypeProviderCollection.Instance.GetProviders())
                    {
                        dd.Items.Add(new ListItem(t.Name, t.Id.ToString()));
                    }
                    dd.Items.Add(new ListItem("Set a default value...", "default"));
                    p.Controls.Add(dd);

                    var tb = new TextBox();
                    tb.ID = "default" + field.Key.ToString();
                    tb.Visible = false;
                    p.Controls.Add(tb);


                    p.Controls.Add(new LiteralControl("</div>"));

                    // add to placeholder
                    phTypeSelect.Controls.Add(p);
                }

                // Built for every foreign key that has prevalue value fields, whether protected or
                // not. The same two conditions guard the later pv and ddv lookups, so those casts
                // find a control.
                if (field.IsForeignKey)
                {

                    if (field.AvailablePrevalueValueFields != null)
                    {

                        var p = new Panel();
                        p.ID = "pv" + field.Key.ToString();
                        p.CssClass = "propertyItem";

                        p.Controls.Add(new LiteralControl("<div class=\"propertyItemheader\">" + field.Name + "<br/><small>select value field</small></div> <div class=\"propertyItemContent\">"));

                        var dd = new DropDownList();
                        dd.ID = "ddv" + field.Key.ToString();
                        dd.CssClass = "propertyFormInput";
                        dd.Items.Add(new ListItem("Choose", ""));

                        foreach (var f in field.AvailablePrevalueValueFields)
                        {
                            dd.Items.Add(new ListItem(f, f));
                        }

                        p.Controls.Add(dd);


                        p.Controls.Add(new LiteralControl("</div>"));




                        // add to placeholder
                        phForeigKeys.Controls.Add(p);

                    }
                }
            }
        }

        private void ddType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The TextBox ID comes from removing the leading "dd" prefix from the DropDownList ID.
            var tb = phTypeSelect.FindControl("default" + ((DropDownList)sender).ID.Substring(2));
            if (tb != null)
            {
                ((TextBox)tb).Visible = ((DropDownList)sender).SelectedValue == "default";
            }
        }

        /// <summary>
        /// Step 1 shows the value-field panel of each checked foreign key and hides the others. It
        /// goes to step 2 only if at least one panel was shown; otherwise it skips to the final
        /// step.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {

            bool showValueFieldStep = false;

            // see if there's anything exposed from the database that needs extra info
            foreach (ListItem li in cblFields.Items)
            {

                var field = dsFields[li.Value];

                if (field.IsForeignKey)
                {
                    if (field.AvailablePrevalueValueFields != null)
                    {
                        var p = (Panel)phForeigKeys.FindControl("pv" + field.Key.ToString());
                        if (li.Selected)
                        {
                            p.Visible = true;
                            showValueFieldStep = true;
                        }
                        else
                        {
                            p.Visible = false;
                        }
                    }
                }

            }

            if (showValueFieldStep)
            {
                pnlStep1.Visible = false;
                pnlStep2.Visible = true;
            }
            else
            {
                ShowFinalStep();
            }
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            ShowFinalStep();
        }

        /// <summary>
        /// OnInit builds a p/dd pair for every non-protected field, and cblFields lists only those
        /// fields, so each lookup here finds its controls. Unchecked fields have their panel
        /// hidden.
        /// </summary>
        private void ShowFinalStep()
        {
            pnlStep1.Visible = false;
            pnlStep2.Visible = false;
            pnlFinal.Visible = true;

            foreach (ListItem li in cblFields.Items)
            {
                var field = dsFields[li.Value];

                var p = (Panel)phTypeSelect.FindControl("p" + field.Key.ToString());

                if (li.Selected)
                {

                    var dd = (DropDownList)phTypeSelect.FindControl("dd" + field.Key.ToString());

                    p.Visible = true;

                    // Preselects a field type by data type, and other data types leave the
                    // selection as it was. The strings are lowercased to match list values made by
                    // Guid.ToString(), which writes lowercase hex. Each configured id must be
                    // among the listed providers.
                    switch (field.FieldDataType)
                    {
                        case FieldDataType.Attachment:
                            dd.SelectedValue = "84A17CF8-B711-46a6-9840-0E4A072AD000".ToLower();
                            break;
                        case FieldDataType.Bool:
                            dd.SelectedValue = Config.DefaultBitFieldType.ToLower();
                            break;
                        case FieldDataType.Date:
                            dd.SelectedValue = Config.DefaultDateTimeFieldType.ToLower();
                            break;
                        case FieldDataType.Int:
                            dd.SelectedValue = Config.DefaultIntegerFieldType.ToLower();
                            break;
                        case FieldDataType.String:
                            dd.SelectedValue = Config.DefaultStringFieldType.ToLower();
                            break;
                    }

                    // Foreign keys override the data-type choice with a fixed provider id.
                    if (field.IsForeignKey)
                    {
                        dd.SelectedValue = "0DD29D42-A6A5-11DE-A2F2-222256D89593".ToLower();
                    }

                }
                else
                {
                    p.Visible = false;
                }
            }
        }


        /// <summary>
        /// Saves the form first, then builds one field for each checked item inside one fieldset on
        /// one page. It updates the form, replaces the form's data-source mappings and redirects to
        /// the form editor.
        /// </summary>
        protected void btnCreate_Click(object sender, EventArgs e)
        {
            var fs = new FormStorage();
            var f = Umbraco.Forms.Core.Form.Create();
            f.Name = txtName.Text;

            var p = Umbraco.Forms.Core.Page.CreatePage();
            p.Caption = "Page";
            var fset = FieldSet.Create();
            fset.Caption = "Fieldset";

            f.DataSource = ds.Id;

            // The form is inserted before the loop, and each mapping's FormId is taken from f.Id.
            fs.InsertForm(f, false);

            // Counts every checked field, including those turned into default values, so the order
            // can have gaps. For example, checking A, B (set to default) and C gives fields A=0
            // and C=2.
            var sortOrder = 0;

            var mappings = new List<FormDataSourceMapping>();
            foreach (ListItem li in cblFields.Items)
            {
                if (li.Selected)
                {
                    var field = dsFields[li.Value];

                    var mapping = new FormDataSourceMapping();
                    mapping.DataType = field.FieldDataType;
                    mapping.DataFieldKey = field.Key;
                    mapping.FormId = f.Id;

                    var fi = Field.Create();

                    // Foreign keys copy their prevalue key field and source into the mapping, and
                    // their field gets the default prevalue source.
                    if (field.IsForeignKey)
                    {
                        mapping.PrevalueKeyfield = field.PrevalueKeyField;
                        mapping.PrevalueTable = field.PrevalueSource;

                        if (field.AvailablePrevalueValueFields != null)
                            mapping.PrevalueValueField = ((DropDownList)phForeigKeys.FindControl("ddv" + field.Key.ToString())).SelectedValue;


                        fi.PreValueSource = FieldPreValueSource.GetDefaultProvider();
                    }

                    if (field.IsMandatory)
                        fi.Mandatory = true;

                    fi.Caption = DisPascalize(field.Name.ToString());
                    fi.SortOrder = sortOrder;
                    var fieldTypeList = (DropDownList)phTypeSelect.FindControl("dd" + field.Key.ToString());


                    // The empty Choose value falls back to the configured default string type. The
                    // default value also resolves that type here, but its field is not added
                    // below.
                    if (fieldTypeList.SelectedValue != "" && fieldTypeList.SelectedValue != "default")
                    {
                        fi.FieldType = FieldTypeProviderCollection.Instance.GetProvider(new Guid(fieldTypeList.SelectedValue));
                    }
                    else
                    {
                        fi.FieldType = FieldTypeProviderCollection.Instance.GetProvider(new Guid(Config.DefaultStringFieldType));
                    }

                    fi.RegEx = string.Empty;
                    fi.DataSourceFieldKey = field.Key;
                    fi.ToolTip = field.Name;
                    // A default-valued field keeps only its mapping, which holds the textbox text;
                    // every other field goes into the fieldset.
                    if (fieldTypeList.SelectedValue != "default")
                    {
                        fset.Fields.Add(fi);
                    }
                    else
                    {
                        mapping.DefaultValue = ((TextBox)phTypeSelect.FindControl("default" + field.Key.ToString())).Text;
                    }


                    mappings.Add(mapping);

                    sortOrder++;
                }

            }

            p.FieldSets.Add(fset);
            f.Pages.Add(p);
            f.DataSource = ds.Id;
            // f is replaced by what UpdateForm returns, and that instance is used for the mappings
            // and the redirect.
            f = fs.UpdateForm(f);
            fs.Dispose();

            // save mappings
            var dsfms = new DataSourceFieldMappingsStorage();
            // delete the old ones first
            dsfms.DeleteFormMappings(f);
            foreach (var mapping in mappings)
            {
                dsfms.InsertMapping(mapping, ds, f);
            }

            dsfms.Dispose();
            Response.Redirect("editForm.aspx?guid=" + f.Id.ToString());
        }

        /// <summary>
        /// Goes back from step 2 to step 1.
        /// </summary>
        protected void Button3_Click(object sender, System.EventArgs e)
        {
            pnlStep2.Visible = false;
            pnlStep1.Visible = true;
        }

        /// <summary>
        /// Goes back from the final step: to step 2 when any checked field is a foreign key,
        /// otherwise to step 1.
        /// </summary>
        protected void Button4_Click(object sender, EventArgs e)
        {
            bool hasFKs = false;
            foreach (ListItem li in cblFields.Items)
            {
                var field = dsFields[li.Value];
                if (field.IsForeignKey)
                {
                    if (li.Selected)
                    {
                        hasFKs = true;
                        break;
                    }
                }
            }

            if (hasFKs)
            {
                pnlFinal.Visible = false;
                pnlStep2.Visible = true;
            }
            else
            {
                pnlFinal.Visible = false;
                pnlStep1.Visible = true;
            }



        }


        /// <summary>
        /// Splits a Pascal-cased name into words for the field caption. FirstName becomes First
        /// Name. In HTMLParser the second pattern splits before the last capital of the run, giving
        /// HTML Parser. The last two patterns split letters from digits, so Zip2 becomes Zip 2.
        /// </summary>
        private string DisPascalize(string PascalString)
        {
            string s = PascalString;
            s = Regex.Replace(s, "([^A-Z])([A-Z])", "$1 $2").Trim();
            s = Regex.Replace(s, "([A-Z])([A-Z])([^A-Z])", "$1 $2$3").Trim();
            s = Regex.Replace(s, "([A-Za-z])([0-9])", "$1 $2").Trim();
            s = Regex.Replace(s, "([0-9])([A-Za-z])", "$1 $2").Trim();
            return s;
        }

    }
}
