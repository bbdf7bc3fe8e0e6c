/*
 * Holds one submission of a form: its state, timestamps, origin and a dictionary of answered
 * values keyed by field id. Create gives a new partially submitted entry with a fresh id, GetForm
 * loads the form definition through its own storage, and ToXml writes the entry and its values as
 * an element tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Umbraco.Core.Persistence;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core
{
    /// <summary>One entry of a form; its values are in RecordFields (key = field id).</summary>
    [Serializable]
    [TableName("UFRecords")]
    public class Record
    {
        public Guid Id { get; set; }
        public Guid Form { get; set; }
        public FormState State { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public string IP { get; set; }
        public int UmbracoPageId { get; set; }
        public object MemberKey { get; set; }
        public Guid CurrentPage { get; set; }
        public Dictionary<Guid, RecordField> RecordFields { get; set; } = new Dictionary<Guid, RecordField>();

        public static Record Create()
        {
            // Created and Updated use local time, and every new entry starts as PartiallySubmitted
            // until RecordService moves it on.
            return new Record { Id = Guid.NewGuid(), Created = DateTime.Now, Updated = DateTime.Now, State = FormState.PartiallySubmitted };
        }

        public RecordField GetRecordField(Guid fieldId)
        {
            RecordField field;
            // Returns null rather than throwing when the field has no answer yet.
            return RecordFields.TryGetValue(fieldId, out field) ? field : null;
        }

        public Form GetForm()
        {
            // Opens and disposes a FormStorage on every call, so repeated calls query storage
            // again.
            using (var storage = new FormStorage()) return storage.GetForm(Form);
        }

        /// <summary>&lt;uformrecord id form state created updated ip pageid memberkey&gt; with its fields and values.</summary>
        public XmlNode ToXml(XmlDocument xd)
        {
            var record = Core.Form.Element(xd, "uformrecord", "id", Id, "form", Form, "state", State, "created", Created.ToString("s"),
                "updated", Updated.ToString("s"), "ip", IP, "pageid", UmbracoPageId, "memberkey", MemberKey);
            var fields = record.AppendChild(xd.CreateElement("fields"));
            // Values without a field definition sort as 0, and OrderBy is stable, so ties keep the
            // dictionary's order.
            foreach (var rf in RecordFields.Values.OrderBy(f => f.Field != null ? f.Field.SortOrder : 0))
            {
                // When the definition is missing, the element gets an empty caption, datatype
                // "String" and sort order 0.
                var field = fields.AppendChild(Core.Form.Element(xd, "field", "id", rf.FieldId, "key", rf.Key,
                    "caption", rf.Field != null ? rf.Field.Caption : "", "datatype", rf.Field != null && rf.Field.FieldType != null ? rf.Field.FieldType.DataType.ToString() : "String",
                    "sortorder", rf.Field != null ? rf.Field.SortOrder : 0));
                var values = field.AppendChild(xd.CreateElement("values"));
                // Dates use the "s" pattern (yyyy-MM-ddTHH:mm:ss) and other values the invariant
                // culture, so 1.5 stays "1.5"; a null value gives an empty element.
                foreach (var v in rf.Values)
                    values.AppendChild(xd.CreateElement("value")).InnerText = v is DateTime ? ((DateTime)v).ToString("s") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            }
            return record;
        }
    }
}
