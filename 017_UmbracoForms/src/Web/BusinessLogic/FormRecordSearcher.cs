/*
 * Builds the entries table for a form: it loads the form, filters all of the form's records by
 * created date and state, and flattens each remaining record into one string per form field. The
 * field captions, in the form's field order, form the schema, and each result's Fields list lines
 * up with it by index.
 */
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
            // The form must exist: a null form from GetForm would throw at form.AllFields.
            using (var forms = new FormStorage())
                form = forms.GetForm(filter.Form);
            var fields = form.AllFields;
            // Both ends of the date range are inclusive, and a missing bound is open; with only
            // StartDate set, everything created at or after it is kept.
            var records = new RecordStorage(ctx).GetAllRecords(filter.Form)
                .Where(r => r.Created >= (filter.StartDate ?? DateTime.MinValue) && r.Created <= (filter.EndDate ?? DateTime.MaxValue))
                .Where(r => filter.States == null || filter.States.Count == 0 || filter.States.Contains(r.State));

            var results = records.Select(r => new EntrySearchResult
            {
                Id = r.Id, Form = r.Form, Created = r.Created, Updated = r.Updated, State = r.State, IP = r.IP, UmbracoPageId = r.UmbracoPageId,
                Fields = fields.Select(f => r.GetRecordField(f.Id) == null ? "" : string.Join(", ", r.GetRecordField(f.Id).Values)).ToList()
            }).ToList();
            // There is no paging, so TotalNumberOfResults always equals the number of results
            // returned.
            return new EntrySearchResultCollection { Schema = fields.Select(f => f.Caption).ToList(), Results = results, TotalNumberOfResults = results.Count };
        }
    }
}
