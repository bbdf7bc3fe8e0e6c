/*
 * Replaces brace-wrapped placeholders in a string with values from a form record. The public Parse
 * builds a lookup from each record field's caption, run through XmlHelper.XmlName, plus record.*
 * entries for several record properties. The private overload then scans the text and substitutes
 * each placeholder whose normalised name is in that lookup.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Data;

namespace Umbraco.Forms.Core.Providers.PlaceHolderParserTypes
{
    [Priority(15)]
    public class ParseRecordPlaceHolders : PlaceHolderParserType
    {
        public ParseRecordPlaceHolders()
        {
            Name = "Parse special params";
            Description = string.Empty;
            this.Id = new System.Guid("21496209-af72-408e-b372-effd949848ab");
        }

        public override string Parse(HttpContext Context, Record record, string value)
        {
            var recordFields = new Dictionary<string, string>();

            // Without a record there is nothing to substitute, so the text is returned untouched.
            if (record == null)
            {
                return value;
            }

            if (record.RecordFields != null)
            {
                foreach (var field in record.RecordFields.Values)
                {
                    // Keys are XmlName forms of captions, so placeholder names are normalised the
                    // same way before lookup.
                    string name = XmlHelper.XmlName(field.Field.Caption);
                    if (recordFields.ContainsKey(name))
                    {
                        // Fields sharing a normalised caption are joined: values "a" then "b" give
                        // "a, b".
                        recordFields[name] = recordFields[name] + ", " + field.ValuesAsString();
                    }
                    else
                    {
                        recordFields.Add(name, field.ValuesAsString());
                    }
                }
            }
            // A form field whose caption normalises to the same name as record.id takes precedence
            // over the record's own Id.
            if (!recordFields.ContainsKey(XmlHelper.XmlName("record.id")) && record.Id != null)
            {
                recordFields.Add(XmlHelper.XmlName("record.id"), record.Id.ToString());
            }
            if (record.Updated != null)
            {
                recordFields.Add(XmlHelper.XmlName("record.updated"), record.Updated.ToString());
            }
            if (record.Created != null)
            {
                recordFields.Add(XmlHelper.XmlName("record.created"), record.Created.ToString());
            }
            if (record.UmbracoPageId != null)
            {
                recordFields.Add(XmlHelper.XmlName("record.umbracopageid"), record.UmbracoPageId.ToString());
            }

            if (record.IP != null)
            {
                recordFields.Add(XmlHelper.XmlName("record.ip"), record.IP.ToString());
            }

            if (record.MemberKey != null)
            {
                recordFields.Add(XmlHelper.XmlName("record.memberkey"), record.MemberKey.ToString());
            }

            return Parse(value, recordFields);
        }

        private static string Parse(string value, Dictionary<string, string> recordFields)
        {
            string returnValue = value;
            // Matches "{", one character, one or more word characters or dots, one character, then
            // "}". So "{record.id}" matches, but "{ab}" does not, because at least three
            // characters are needed inside.
            var regex = new Regex(@"\{.[\w\.]+.\}");
            var matches = regex.Matches(value);
            foreach (Match match in matches)
            {
                string key = XmlHelper.XmlName(match.Value.Trim(new char[] { '{', '}' }));
                if (recordFields.ContainsKey(key))
                {
                    // Placeholders with no matching key are left as written; Replace swaps every
                    // occurrence of the matched text.
                    returnValue = returnValue.Replace(match.Value, recordFields[key]);
                }
            }

            return returnValue;
        }
    }
}
