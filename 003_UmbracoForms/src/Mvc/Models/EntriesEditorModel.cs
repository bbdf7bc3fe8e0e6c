/*
 * Editor model for a form's entries screen. Construction builds the toolbar from the current
 * request's URL and adds an export button only when the user may export that form. Once Guid is
 * set, ColumnSettings and FieldColumns both load the form from FormStorage and walk its pages,
 * fieldsets and fields. ColumnSettings yields a string of script column definitions in form order,
 * while FieldColumns yields a caption list sorted by key and cached for the model's lifetime.
 * BindModel fills properties from posted values with no prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Framework;
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Model.BackOffice.UIElements;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.MVC.Models
{
    public class EntriesEditorModel : EditorModel, IModelBindAware
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so the URL-based toolbar is built before
        /// the id is checked.
        /// </summary>
        public EntriesEditorModel(HiveId id)
            : this()
        {
            Mandate.ParameterNotEmpty(id, "id");
            Id = id;
        }

        public EntriesEditorModel()
        {
            PopulateUIElements();
        }

        protected void PopulateUIElements()
        {
            //Clear all UI elements
            UIElements.Clear();

            // Needs HttpContext.Current, so the model can only be constructed during a request.
            // Splitting '/x/y/z' gives '', 'x', 'y' and 'z', so the key is 'z'. A trailing slash
            // would make the key empty.
            string[] urlparts = HttpContext.Current.Request.RawUrl.Split('/');
            string key = urlparts.Last();
            HiveId hiveID = new HiveId(key);
            
            // The cast requires the HiveId's Value to hold a Guid. The button is added only when
            // the user may export entries of that form.
            if(Security.CanCurrentUserExport((Guid)hiveID.Value))
                UIElements.Add(new ButtonUIElement() { Alias = "ExportFormEntries", Title = "Export form entries", CssClass = "export-formentries-button toolbar-button", AdditionalData = new Dictionary<string, string> { { "id", "submit_ExportFormEntries" }, { "name", "submit.ExportFormEntries" } } });
        }

        public void BindModel(IModelUpdator modelUpdator)
        {
            Mandate.ParameterNotNull(modelUpdator, "updator");
            modelUpdator.BindModel(this, string.Empty);
        }


        /// <summary>
        /// Cache for FieldColumns. It is filled on the first read and never cleared, so later
        /// changes to Guid do not rebuild it.
        /// </summary>
        private SortedList<string, string> _fieldcolums;

        public Guid Guid { get; set; }

        /// <summary>
        /// Reloads the form on every read. The result is JavaScript, not JSON, because the fnRender
        /// values are unquoted function names.
        /// </summary>
        public string ColumnSettings
        {
            get
            {
                string ColumnSettings = string.Empty;

                FormStorage fs = new FormStorage();
                var form = fs.GetForm(Guid);
                fs.Dispose();
                foreach (var page in form.Pages)
                {
                    foreach (var fieldset in page.FieldSets)
                    {
                        foreach (var field in fieldset.Fields)
                        {
                            // Each handled type appends a fragment that starts with ", ", so the
                            // string is meant to follow existing definitions. For a String field
                            // and then a Bit field the result is ", {renderString...},
                            // {renderBoolean...}". Other data types add nothing, so there can be
                            // fewer fragments than fields.
                            switch(field.FieldType.DataType)
                            {
                                case Forms.Core.FieldDataType.String:
                                    ColumnSettings += ", {\"fnRender\": renderString, \"bSortable\": false}";
                                    break;
                                case Forms.Core.FieldDataType.LongString:
                                    ColumnSettings += ", {\"fnRender\": renderLongString, \"bSortable\": false}";
                                    break;
                                case Forms.Core.FieldDataType.Integer:
                                    ColumnSettings += ", {\"fnRender\": renderInteger, \"bSortable\": false}";
                                    break;
                                case Forms.Core.FieldDataType.Date:
                                    ColumnSettings += ", {\"fnRender\": renderDate, \"bSortable\": false}";
                                    break;
                                case Forms.Core.FieldDataType.Bit:
                                    ColumnSettings += ", {\"fnRender\": renderBoolean, \"bSortable\": false}";
                                    break;
                            }
                        }
                    }
                }

                return ColumnSettings;
            }
        }

        public SortedList<string,string> FieldColumns
        {
            get {

                // Built only once per instance and reused on later reads.
                if (_fieldcolums == null)
                {
                    SortedList<string, string> FormFieldColumns = new SortedList<string, string>();
                    FormStorage fs = new FormStorage();
                    var form = fs.GetForm(Guid);
                    fs.Dispose();
                    foreach (var page in form.Pages)
                    {
                        foreach (var fieldset in page.FieldSets)
                        {
                            foreach (var field in fieldset.Fields)
                            {
                                // Appending the field Id keeps two fields with the same caption
                                // distinct. SortedList orders by key, so captions Name and Email
                                // come out as Email first, not in form order.
                                FormFieldColumns.Add(field.Caption + "." + field.Id.ToString(), field.Caption);
                            }
                        }
                    }
                    _fieldcolums = FormFieldColumns;
                }
                return _fieldcolums;
            }
        }

    }
}
