/*
 * Base classes for field kinds and record exporters. A FieldType builds its editor lazily from the
 * associated field, its values and its prevalues. ProcessValue then collects posted values, either
 * from that editor once Rendered is set or from the request under the field id, and stores them
 * back in Values. ExportType reads a form's records as XML through the storage classes and turns
 * them into text via Export, which subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core.Attributes;

namespace Umbraco.Forms.Core
{
    /// <summary>A kind of field: its editor control, data type, posted values and validation.</summary>
    public abstract class FieldType : ProviderBase
    {
        private WebControl _editor;

        public FieldDataType DataType { get; set; } = FieldDataType.String;
        public bool SupportsPrevalues { get; set; }
        public bool HideLabel { get; set; }
        public bool HideField { get; set; }
        public Field AssociatedField { get; set; }
        public bool Rendered { get; set; }
        public List<object> Values { get; set; } = new List<object>();

        /// <summary>The editor control, built on first get from the field, its values and prevalues.</summary>
        public virtual WebControl Editor
        {
            // Built once and then kept; assigning Editor replaces it. ProcessValue reads _editor
            // directly, so it never triggers a build.
            get { return _editor ?? (_editor = CreateEditor()); }
            set { _editor = value; }
        }

        /// <summary>Default editor: a text box holding the first value; list fields list their prevalues, each answered by its text.</summary>
        protected virtual WebControl CreateEditor()
        {
            // The field id names the control so posted values can be found under it again; without
            // a field a random id is used.
            var id = AssociatedField != null ? AssociatedField.Id.ToString() : Guid.NewGuid().ToString();
            if (SupportsPrevalues)
            {
                var list = new DropDownList { ID = id };
                // Each item's text and value are both the prevalue text, so the selection and
                // posted values are that text, not the prevalue id.
                foreach (var pv in GetPreValues()) list.Items.Add(new ListItem(pv.Value));
                var selected = Values.FirstOrDefault();
                // Only the first value is selected, and only when a matching item exists;
                // otherwise the list keeps its default selection.
                if (selected != null && list.Items.FindByValue(selected.ToString()) != null) list.SelectedValue = selected.ToString();
                return list;
            }
            return new TextBox { ID = id, Text = Values.Count > 0 ? Convert.ToString(Values[0]) : "" };
        }

        protected List<PreValue> GetPreValues()
        {
            var source = AssociatedField != null ? AssociatedField.PreValueSource : null;
            // Without a prevalue source type, the field's own PreValues are used (an empty list
            // when there is no field); otherwise the source type supplies them.
            if (source == null || source.Type == null) return AssociatedField != null ? AssociatedField.PreValues : new List<PreValue>();
            return source.Type.GetPreValues(AssociatedField);
        }

        public virtual string FieldTypeViewName { get { return "FieldType." + GetType().Name + ".cshtml"; } }

        public virtual bool HasSettings() { return Settings().Count > 0; }

        public virtual Dictionary<string, Setting> Settings() { return ProviderSettings.Of(this); }

        public virtual string RenderPreview() { return "<input type=\"text\" class=\"textfield\" />"; }

        public virtual string RenderPreviewWithPrevalues(List<object> prevalues) { return RenderPreview(); }

        /// <summary>The posted values: from the rendered editor, else each value posted under the field id.</summary>
        public virtual List<object> ProcessValue(HttpContextBase context)
        {
            var values = new List<object>();
            // Needs both Rendered and an existing editor. A list control yields every selected
            // item's value, a check box its bool, a text box its text, and any other control
            // nothing.
            if (Rendered && _editor != null)
            {
                var list = _editor as ListControl;
                if (list != null) values.AddRange(list.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => (object)i.Value));
                else if (_editor is CheckBox) values.Add(((CheckBox)_editor).Checked);
                else if (_editor is TextBox) values.Add(((TextBox)_editor).Text);
            }
            else if (AssociatedField != null && context != null)
            {
                // Request.Params merges query string, form, cookies and server variables;
                // GetValues returns null for an absent key, which leaves the list empty.
                var posted = context.Request.Params.GetValues(AssociatedField.Id.ToString());
                if (posted != null) values.AddRange(posted);
            }
            // Values is replaced even when nothing was found, so a later CreateEditor shows the
            // posted state.
            Values = values;
            return values;
        }

        public virtual List<Exception> Validate(HttpContextBase context) { return new List<Exception>(); }
    }

    /// <summary>Exports records of a form; override Export or ExportRecords.</summary>
    public abstract class ExportType : ProviderBase
    {
        public string Icon { get; set; }
        public string FileExtension { get; set; }

        public void LoadSettings(Dictionary<string, object> settings)
        {
            // Each value is converted to a string before loading; a null dictionary leaves the
            // settings unchanged.
            if (settings != null) ProviderSettings.Load(this, settings.ToDictionary(s => s.Key, s => Convert.ToString(s.Value)));
        }

        public virtual Dictionary<string, Setting> Settings() { return ProviderSettings.Of(this); }

        public virtual string Export(System.Xml.XmlNode records) { return records.OuterXml; }

        public virtual string ExportForm(Form form) { return ExportRecords(new RecordExportFilter { Form = form.Id }); }

        public virtual string ExportRecords(RecordExportFilter filter)
        {
            using (var forms = new Umbraco.Forms.Data.Storage.FormStorage())
            using (var viewer = new Umbraco.Forms.Data.Storage.RecordsViewer())
                return Export(viewer.GetXmlRecords(forms.GetForm(filter.Form), -1, filter.States != null && filter.States.Count > 0 ? filter.States : null,
                    filter.StartDate ?? DateTime.Now.Subtract(new TimeSpan(10000, 0, 0, 0)), new System.Xml.XmlDocument()));
        }
    }
}
