/*
 * Holds the values given for one field of one record, linked both to that record and to the field
 * definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class RecordField
    {
        private Field _field;

        public Guid Key { get; set; }
        public Guid Record { get; set; }
        public Guid FieldId { get; set; }
        public List<object> Values { get; set; } = new List<object>();

        /// <summary>The form field these values answer; setting it also sets FieldId.</summary>
        public Field Field
        {
            get { return _field; }
            set { _field = value; if (value != null) FieldId = value.Id; }
        }

        public bool HasValue()
        {
            // True when at least one value is non-null with non-empty text, so [null, ""] counts
            // as unanswered.
            return Values != null && Values.Any(v => v != null && v.ToString() != "");
        }

        public string ValuesAsString()
        {
            // A null list yields an empty string, and nulls become empty entries, so [a, null, b]
            // gives "a, , b".
            return string.Join(", ", (Values ?? new List<object>()).Select(v => Convert.ToString(v)));
        }

        public string ValuesAsString(bool htmlEncode)
        {
            return ValuesAsString();
        }
    }
}
