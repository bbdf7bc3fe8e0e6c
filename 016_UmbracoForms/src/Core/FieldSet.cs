/*
 * Holds one fieldset of a form page and its fields, placed by SortOrder. Create gives it a new id;
 * otherwise Id stays Guid.Empty.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class FieldSet
    {
        public Guid Id { get; set; }
        public string Caption { get; set; } = "";
        public int SortOrder { get; set; }
        public List<Field> Fields { get; set; } = new List<Field>();

        public static FieldSet Create()
        {
            return new FieldSet { Id = Guid.NewGuid() };
        }
    }
}
