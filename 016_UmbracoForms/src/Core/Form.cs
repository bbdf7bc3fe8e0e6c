/*
 * Models a form as pages of fieldsets of fields, plus its submit, validation and indicator
 * settings, and writes it all to XML. Create starts from the configured defaults via FormSettings.
 * AllFields flattens the tree in sort order. ToXml instead walks the lists in their stored order
 * and emits one element per page, fieldset, field, setting, prevalue and condition rule. Element
 * writes every attribute as invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class Form : IFormObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public DateTime Created { get; set; }
        public List<Page> Pages { get; set; } = new List<Page>();
        public bool Archived { get; set; }
        public Guid DataSource { get; set; }
        public List<FormDataSourceMapping> DataSourceMappings { get; set; } = new List<FormDataSourceMapping>();
        public bool DisableDefaultStylesheet { get; set; }
        public FormFieldIndication FieldIndicationType { get; set; }
        public int GoToPageOnSubmit { get; set; }
        public bool HideFieldValidation { get; set; }
        public string Indicator { get; set; } = "";
        public string InvalidErrorMessage { get; set; } = "";
        public string RequiredErrorMessage { get; set; } = "";
        public bool ManualApproval { get; set; }
        public string MessageOnSubmit { get; set; } = "";
        public bool ShowValidationSummary { get; set; }
        /// <summary>
        /// Records are stored locally unless a form says otherwise; Create overwrites this with the
        /// configured default.
        /// </summary>
        public bool StoreRecordsLocally { get; set; } = true;
        public string XPathOnSubmit { get; set; } = "";
        public List<Guid> WorkflowIds { get; set; } = new List<Guid>();

        /// <summary>The fields of every page and fieldset, in order (the same Field instances).</summary>
        [JsonIgnore]
        public List<Field> AllFields
        {
            // Sorts by SortOrder at each level. OrderBy is stable, so equal sort orders keep list
            // order. The result is a new list, so adding to it changes no page.
            get { return Pages.OrderBy(p => p.SortOrder).SelectMany(p => p.FieldSets.OrderBy(fs => fs.SortOrder)).SelectMany(fs => fs.Fields.OrderBy(f => f.SortOrder)).ToList(); }
        }

        /// <summary>A new form with a new id and the default form settings.</summary>
        public static Form Create()
        {
            // Created uses local time, and the defaults are read again from configuration on every
            // call.
            return FormSettings.GetDefault().Set(new Form { Id = Guid.NewGuid(), Created = DateTime.Now });
        }

        public XmlNode ToXml(XmlDocument xd)
        {
            // Booleans are written as "True"/"False", enums by name, and Created in the sortable
            // "s" format.
            var form = Element(xd, "form", "id", Id, "name", Name, "created", Created.ToString("s"), "archived", Archived,
                "manualapproval", ManualApproval, "storerecordslocally", StoreRecordsLocally, "datasource", DataSource,
                "gotopageonsubmit", GoToPageOnSubmit, "xpathonsubmit", XPathOnSubmit, "messageonsubmit", MessageOnSubmit,
                "fieldindicationtype", FieldIndicationType, "indicator", Indicator, "requirederrormessage", RequiredErrorMessage,
                "invaliderrormessage", InvalidErrorMessage, "showvalidationsummary", ShowValidationSummary,
                "hidefieldvalidation", HideFieldValidation, "disabledefaultstylesheet", DisableDefaultStylesheet);
            // Stored list order, not SortOrder, decides element order here; readers must sort if
            // they need it.
            foreach (var page in Pages)
            {
                var p = form.AppendChild(Element(xd, "page", "id", page.Id, "caption", page.Caption, "sortorder", page.SortOrder));
                foreach (var fieldset in page.FieldSets)
                {
                    var fs = p.AppendChild(Element(xd, "fieldset", "id", fieldset.Id, "caption", fieldset.Caption, "sortorder", fieldset.SortOrder));
                    foreach (var field in fieldset.Fields)
                    {
                        var f = fs.AppendChild(Element(xd, "field", "id", field.Id, "caption", field.Caption, "alias", field.Alias,
                            "fieldtypeid", field.FieldTypeId, "mandatory", field.Mandatory, "regex", field.RegEx, "tooltip", field.ToolTip,
                            "sortorder", field.SortOrder, "requirederrormessage", field.RequiredErrorMessage,
                            "invaliderrormessage", field.InvalidErrorMessage, "datasourcefieldkey", field.DataSourceFieldKey,
                            "prevaluesourceid", field.PreValueSourceId));
                        var settings = f.AppendChild(xd.CreateElement("settings"));
                        foreach (var s in field.Settings) settings.AppendChild(Element(xd, "setting", "key", s.Key, "value", s.Value));
                        var prevalues = f.AppendChild(xd.CreateElement("prevalues"));
                        foreach (var pv in field.PreValues)
                            prevalues.AppendChild(Element(xd, "prevalue", "id", pv.Id, "sortorder", pv.SortOrder)).InnerText = pv.Value ?? "";
                        // Every field element gets a condition child; a field without one writes a
                        // new FieldCondition's values.
                        var c = field.Condition ?? new FieldCondition();
                        var condition = f.AppendChild(Element(xd, "condition", "enabled", c.Enabled, "actiontype", c.ActionType, "logictype", c.LogicType));
                        foreach (var r in c.Rules)
                            condition.AppendChild(Element(xd, "rule", "id", r.Id, "field", r.Field, "operator", r.Operator)).InnerText = r.Value ?? "";
                    }
                }
            }
            return form;
        }

        /// <summary>
        /// Attributes alternate name and value, e.g. ("id", 5, "caption", "A") gives id="5"
        /// caption="A". An odd count throws on the missing value, and null values become empty
        /// strings.
        /// </summary>
        internal static XmlElement Element(XmlDocument xd, string name, params object[] attributes)
        {
            var e = xd.CreateElement(name);
            for (var i = 0; i < attributes.Length; i += 2)
                e.SetAttribute((string)attributes[i], Convert.ToString(attributes[i + 1], System.Globalization.CultureInfo.InvariantCulture) ?? "");
            return e;
        }
    }
}
