/*
 * Holds one form page: its caption, its position by SortOrder, and its fieldsets. CreatePage gives
 * it a new id; otherwise Id stays Guid.Empty.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class Page
    {
        public Guid Id { get; set; }
        public string Caption { get; set; } = "";
        public int SortOrder { get; set; }
        public List<FieldSet> FieldSets { get; set; } = new List<FieldSet>();

        public static Page CreatePage()
        {
            return new Page { Id = Guid.NewGuid() };
        }
    }
}
