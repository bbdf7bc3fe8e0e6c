/*
 * Turns a form into an XML document and back. Export appends the stored workflows, each with its
 * settings, under the form's own element. Import rebuilds pages, fieldsets, fields, settings,
 * prevalues and conditions from the first form element. With insert, every form, page, fieldset,
 * field and rule gets a fresh id and conditions are pointed at the new field ids; the form and the
 * workflows found under its element are then stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Data
{
    /// <summary>A form definition as XML (.ucf: Form.ToXml plus its workflows) and back.</summary>
    public static class ImportExportHelper
    {
        public static XmlDocument ExportFormToXml(Form form)
        {
            var xd = new XmlDocument();
            // The form's element becomes the document root, and the workflows element is its
            // child.
            var root = (XmlElement)xd.AppendChild(form.ToXml(xd));
            var workflows = root.AppendChild(xd.CreateElement("workflows"));
            using (var storage = new WorkflowStorage())
                foreach (var w in storage.GetAllWorkFlows(form))
                {
                    var wf = workflows.AppendChild(Form.Element(xd, "workflow", "id", w.Id, "name", w.Name, "type", w.WorkflowTypeId,
                        "executeson", w.ExecutesOn, "active", w.Active, "sortorder", w.SortOrder));
                    var settings = wf.AppendChild(xd.CreateElement("settings"));
                    foreach (var s in w.Settings) settings.AppendChild(Form.Element(xd, "setting", "key", s.Key, "value", s.Value));
                }
            return xd;
        }

        /// <summary>The form of the XML; when insert, with fresh ids (rule references rewritten), stored with its workflows.</summary>
        public static Form ImportFormFromXml(XmlDocument doc, bool insert, string directory)
        {
            // Takes the first form element anywhere in the document; its id must be a valid GUID,
            // since Guid.Parse throws where the other attributes fall back to defaults.
            var f = (XmlElement)doc.SelectSingleNode("//form");
            var form = new Form
            {
                Id = Guid.Parse(f.GetAttribute("id")), Name = f.GetAttribute("name"), Archived = Bool(f, "archived"),
                ManualApproval = Bool(f, "manualapproval"), StoreRecordsLocally = Bool(f, "storerecordslocally"),
                DataSource = Id(f, "datasource"), GoToPageOnSubmit = Int(f, "gotopageonsubmit"), XPathOnSubmit = f.GetAttribute("xpathonsubmit"),
                MessageOnSubmit = f.GetAttribute("messageonsubmit"), Indicator = f.GetAttribute("indicator"),
                FieldIndicationType = Enum<FormFieldIndication>(f, "fieldindicationtype"), RequiredErrorMessage = f.GetAttribute("requirederrormessage"),
                InvalidErrorMessage = f.GetAttribute("invaliderrormessage"), ShowValidationSummary = Bool(f, "showvalidationsummary"),
                HideFieldValidation = Bool(f, "hidefieldvalidation"), DisableDefaultStylesheet = Bool(f, "disabledefaultstylesheet")
            };
            // Pages, fieldsets and fields are read in document order, and their SortOrder
            // attributes are kept as given, not renumbered.
            foreach (XmlElement p in f.SelectNodes("page"))
            {
                var page = new Page { Id = Id(p, "id"), Caption = p.GetAttribute("caption"), SortOrder = Int(p, "sortorder") };
                form.Pages.Add(page);
                foreach (XmlElement s in p.SelectNodes("fieldset"))
                {
                    var fieldset = new FieldSet { Id = Id(s, "id"), Caption = s.GetAttribute("caption"), SortOrder = Int(s, "sortorder") };
                    page.FieldSets.Add(fieldset);
                    foreach (XmlElement x in s.SelectNodes("field"))
                    {
                        // A missing or empty data source key becomes null, since GetAttribute
                        // returns "" for absent attributes.
                        var field = new Field
                        {
                            Id = Id(x, "id"), Caption = x.GetAttribute("caption"), Alias = x.GetAttribute("alias"), FieldTypeId = Id(x, "fieldtypeid"),
                            Mandatory = Bool(x, "mandatory"), RegEx = x.GetAttribute("regex"), ToolTip = x.GetAttribute("tooltip"), SortOrder = Int(x, "sortorder"),
                            RequiredErrorMessage = x.GetAttribute("requirederrormessage"), InvalidErrorMessage = x.GetAttribute("invaliderrormessage"),
                            DataSourceFieldKey = x.GetAttribute("datasourcefieldkey") == "" ? null : x.GetAttribute("datasourcefieldkey"),
                            PreValueSourceId = Id(x, "prevaluesourceid")
                        };
                        foreach (XmlElement st in x.SelectNodes("settings/setting"))
                            field.Settings.Add(new Setting<string, string> { Key = st.GetAttribute("key"), Value = st.GetAttribute("value") });
                        foreach (XmlElement pv in x.SelectNodes("prevalues/prevalue"))
                            field.PreValues.Add(new PreValue { Id = pv.GetAttribute("id"), SortOrder = Int(pv, "sortorder"), Value = pv.InnerText });
                        var c = x.SelectSingleNode("condition") as XmlElement;
                        if (c != null)
                        {
                            // The condition is tied to the field's id as read from the XML; with
                            // insert it is updated below.
                            field.Condition = new FieldCondition { Field = field.Id, Enabled = Bool(c, "enabled"), ActionType = Enum<FieldConditionActionType>(c, "actiontype"), LogicType = Enum<FieldConditionLogicType>(c, "logictype") };
                            foreach (XmlElement r in c.SelectNodes("rule"))
                                field.Condition.Rules.Add(new FieldConditionRule { Id = Id(r, "id"), Field = Id(r, "field"), Operator = Enum<FieldConditionRuleOperator>(r, "operator"), Value = r.InnerText });
                        }
                        fieldset.Fields.Add(field);
                    }
                }
            }
            // Without insert, the form keeps the ids from the XML and nothing is stored.
            if (!insert) return form;

            // Maps each old field id to its new one so that rules referring to fields can be
            // rewritten.
            var ids = new Dictionary<Guid, Guid>();
            form.Id = System.Guid.NewGuid();
            foreach (var page in form.Pages)
            {
                page.Id = System.Guid.NewGuid();
                foreach (var fs in page.FieldSets)
                {
                    fs.Id = System.Guid.NewGuid();
                    // The index uses the old field.Id, evaluated before the assignment, so ids
                    // maps old to new; a repeated old id keeps the last new one.
                    foreach (var field in fs.Fields) field.Id = ids[field.Id] = System.Guid.NewGuid();
                }
            }
            foreach (var field in form.AllFields)
            {
                field.Condition.Field = field.Id;
                foreach (var rule in field.Condition.Rules)
                {
                    rule.Id = System.Guid.NewGuid();
                    Guid mapped;
                    // Rules naming a field outside this form keep their original id.
                    if (ids.TryGetValue(rule.Field, out mapped)) rule.Field = mapped;
                }
            }
            // The form is stored before its workflows, which are then linked by the new form id; a
            // null directory is passed as "".
            using (var forms = new FormStorage()) forms.InsertForm(form, directory ?? "");
            using (var workflows = new WorkflowStorage())
                foreach (XmlElement w in f.SelectNodes("workflows/workflow"))
                {
                    var workflow = new Workflow
                    {
                        Name = w.GetAttribute("name"), Form = form.Id, WorkflowTypeId = Id(w, "type"), ExecutesOn = Enum<FormState>(w, "executeson"),
                        SortOrder = Int(w, "sortorder")
                    };
                    // A repeated key keeps its last value.
                    foreach (XmlElement st in w.SelectNodes("settings/setting")) workflow.Settings[st.GetAttribute("key")] = st.GetAttribute("value");
                    workflows.InsertWorkflow(form, workflow);
                }
            return form;
        }

        /// <summary>
        /// Only text that bool.TryParse accepts as true, such as "true" or "True", gives true;
        /// missing or other text gives false.
        /// </summary>
        private static bool Bool(XmlElement e, string name) { bool b; return bool.TryParse(e.GetAttribute(name), out b) && b; }
        /// <summary>
        /// Missing or non-numeric text gives 0.
        /// </summary>
        private static int Int(XmlElement e, string name) { int i; return int.TryParse(e.GetAttribute(name), out i) ? i : 0; }
        /// <summary>
        /// Missing or malformed text gives Guid.Empty.
        /// </summary>
        private static Guid Id(XmlElement e, string name) { Guid g; return System.Guid.TryParse(e.GetAttribute(name), out g) ? g : System.Guid.Empty; }
        /// <summary>
        /// Accepts member names (case-sensitive) and numeric text; anything else gives the enum's
        /// zero value, default(T).
        /// </summary>
        private static T Enum<T>(XmlElement e, string name) where T : struct { T v; return System.Enum.TryParse(e.GetAttribute(name), out v) ? v : default(T); }
    }
}
