using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Web.Models.Backoffice;

namespace Umbraco.Forms.Web.BusinessLogic
{
    public class FormRecordSearcher
    {
        /// <summary>The form's records that pass the filter (states, created date range), oldest first, with their
        /// values under the form's field captions (page, fieldset, field order).</summary>
        public static EntrySearchResultCollection QueryDataBase(RecordExportFilter filter, DatabaseContext ctx)
        {
            Form form;
            using (var forms = new FormStorage())
                form = forms.GetForm(filter.Form);
            var fields = form.AllFields;
            var db = ctx.Database;

            var records = db.Fetch<RecordRow>("SELECT Id, Form, Created, Updated, State, IP, UmbracoPageId FROM UFRecords WHERE Form = @0 AND Created >= @1 AND Created <= @2 ORDER BY Created",
                filter.Form, filter.StartDate ?? new DateTime(1753, 1, 1), filter.EndDate ?? DateTime.MaxValue)
                .Where(r => filter.States == null || filter.States.Count == 0 || filter.States.Contains((FormState)r.State)).ToList();
            var values = db.Fetch<ValueRow>("SELECT f.Record AS Record, f.Field AS Field, d.Value AS Value FROM UFRecordFields f INNER JOIN UFRecordDataString d ON d.[Key] = f.[Key] " +
                "INNER JOIN UFRecords r ON r.Id = f.Record WHERE r.Form = @0 ORDER BY d.Id", filter.Form).ToLookup(v => v.Record);

            var results = records.Select(r => new EntrySearchResult
            {
                Id = r.Id, Form = r.Form, Created = r.Created, Updated = r.Updated, State = (FormState)r.State, IP = r.IP, UmbracoPageId = r.UmbracoPageId ?? 0,
                Fields = fields.Select(f => string.Join(", ", values[r.Id].Where(v => v.Field == f.Id).Select(v => v.Value))).ToList()
            }).ToList();
            return new EntrySearchResultCollection { Schema = fields.Select(f => f.Caption).ToList(), Results = results, TotalNumberOfResults = results.Count };
        }

        public class RecordRow
        {
            public Guid Id { get; set; }
            public Guid Form { get; set; }
            public DateTime Created { get; set; }
            public DateTime Updated { get; set; }
            public int State { get; set; }
            public string IP { get; set; }
            public int? UmbracoPageId { get; set; }
        }

        public class ValueRow
        {
            public Guid Record { get; set; }
            public Guid Field { get; set; }
            public string Value { get; set; }
        }
    }
}
