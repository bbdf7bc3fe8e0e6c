using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Web.Models.Backoffice
{
    /// <summary>One entry of a form: its record data and its field values in the schema's order.</summary>
    public class EntrySearchResult
    {
        public Guid Id { get; set; }
        public Guid Form { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public FormState State { get; set; }
        public string IP { get; set; }
        public int UmbracoPageId { get; set; }
        public List<string> Fields { get; set; } = new List<string>();
    }

    /// <summary>The entries of a search with the field captions they are listed by.</summary>
    public class EntrySearchResultCollection
    {
        public List<string> Schema { get; set; } = new List<string>();
        public IEnumerable<EntrySearchResult> Results { get; set; } = new List<EntrySearchResult>();
        public int TotalNumberOfResults { get; set; }
    }
}
