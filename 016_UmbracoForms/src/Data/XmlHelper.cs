/*
 * Converts records to and from XML: a uformrecords root, optionally tagged with the form's id and
 * name, holds one uformrecord element per record, produced by Record.ToXml. XmlToRecords reads
 * those elements back into Record objects, rebuilding minimal Field objects from the attributes.
 * XmlName turns arbitrary text into a lower-case, element-friendly name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Data
{
    /// <summary>Records as XML: &lt;uformrecords form name&gt; of &lt;uformrecord&gt; (Record.ToXml) and back.</summary>
    public static class XmlHelper
    {
        /// <summary>Letters and digits kept, others '_', a leading digit prefixed with '_', lower case.</summary>
        public static string XmlName(string text)
        {
            // For example, "2nd Name!" becomes "2nd_name_", and because it starts with a digit,
            // "_2nd_name_". Null becomes "".
            var sb = new StringBuilder();
            foreach (var c in text ?? "") sb.Append(char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : '_');
            var name = sb.ToString();
            return name.Length > 0 && char.IsDigit(name[0]) ? "_" + name : name;
        }

        public static XmlNode XmlRecordsRootNode(XmlDocument xd, Form form)
        {
            var root = xd.CreateElement("uformrecords");
            // With a null form, the root carries no attributes.
            if (form != null)
            {
                root.SetAttribute("form", form.Id.ToString());
                root.SetAttribute("name", form.Name);
            }
            return root;
        }

        public static XmlNode ConvertRecordsToXml(Form form, List<Record> records, XmlDocument xd)
        {
            var root = XmlRecordsRootNode(xd, form);
            // Each record node is created from the same document so it can be appended. The root
            // itself is returned detached, not appended to xd.
            foreach (var record in records) root.AppendChild(record.ToXml(xd));
            return root;
        }

        public static List<Record> XmlToRecords(XmlNode xml)
        {
            var records = new List<Record>();
            if (xml == null) return records;
            // descendant-or-self matches both a root holding records and a single uformrecord
            // element passed directly; null input gives an empty list.
            foreach (XmlElement r in xml.SelectNodes("descendant-or-self::uformrecord"))
            {
                var record = new Record
                {
                    Id = Guid.Parse(r.GetAttribute("id")),
                    Form = Guid.Parse(r.GetAttribute("form")),
                    State = (FormState)Enum.Parse(typeof(FormState), r.GetAttribute("state")),
                    Created = DateTime.Parse(r.GetAttribute("created"), CultureInfo.InvariantCulture),
                    Updated = DateTime.Parse(r.GetAttribute("updated"), CultureInfo.InvariantCulture),
                    IP = r.GetAttribute("ip"),
                    UmbracoPageId = int.Parse("0" + r.GetAttribute("pageid")),
                    MemberKey = r.GetAttribute("memberkey")
                };
                foreach (XmlElement f in r.SelectNodes("fields/field"))
                {
                    // Field holds only what the XML carries (id, caption, sort order) and is not
                    // linked to the form's own field.
                    var field = new Field { Id = Guid.Parse(f.GetAttribute("id")), Caption = f.GetAttribute("caption"), SortOrder = int.Parse("0" + f.GetAttribute("sortorder")) };
                    record.RecordFields[field.Id] = new RecordField
                    {
                        Key = Guid.Parse(f.GetAttribute("key")), Record = record.Id, Field = field,
                        Values = f.SelectNodes("values/value").Cast<XmlNode>().Select(v => (object)v.InnerText).ToList()
                    };
                }
                records.Add(record);
            }
            return records;
        }
    }
}
