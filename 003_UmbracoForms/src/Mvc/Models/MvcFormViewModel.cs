/*
 * Holds one step of a multi-page form between requests. Model binding fills the form id, step and
 * record id, then Build turns page FormStep of the form into fieldset and field view models. Each
 * field gets the values stored in the record when a record is given. The Form property loads the
 * form lazily and reloads it when FormId changes.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Extensions;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.MVC.Models;

namespace Umbraco.Forms.Mvc.Models
{
    /// <summary>
    /// The model of the form views: bound from the posted form by name (FormId, FormStep, RecordId,
    /// PreviousClicked), then Build() loads the form and the fieldsets of step FormStep.
    /// </summary>
    public class FormViewModel
    {
        public Guid FormId { get; set; }
        public int FormStep { get; set; }
        public string RecordId { get; set; }
        public bool SubmitHandled { get; set; }
        public string PreviousClicked { get; set; }
        public Record Record { get; set; }

        /// <summary>
        /// Cache behind Form; Build clears it so each build reads the form again.
        /// </summary>
        private Form _form;

        /// <summary>The form of FormId (loaded on first use when Build has not run, e.g. for a repeated submit).</summary>
        public Form Form
        {
            get
            {
                // Reloads when nothing is cached or FormId now names another form; a form that
                // can't be found gives null.
                if (_form == null || _form.Id != FormId)
                    using (var forms = new FormStorage()) _form = forms.GetForm(FormId);
                return _form;
            }
        }
        public List<FieldsetViewModel> FieldSets { get; private set; } = new List<FieldsetViewModel>();
        public string PageCaption { get; private set; }
        public bool IsFirstPage { get { return FormStep <= 1; } }
        /// <summary>
        /// With 3 pages, step 3 or beyond is the last page.
        /// </summary>
        public bool IsLastPage { get { return Form != null && FormStep >= Form.Pages.Count; } }

        public void Build()
        {
            _form = null;
            // A Record already set is kept; otherwise RecordId must be a GUID string, as new Guid
            // throws FormatException on anything else.
            if (!string.IsNullOrEmpty(RecordId) && Record == null)
                using (var records = new RecordStorage())
                    Record = records.GetRecord(new Guid(RecordId));

            FieldSets = new List<FieldsetViewModel>();
            PageCaption = null;
            // An out-of-range step, e.g. step 4 of a 3-page form, leaves no fieldsets and no
            // caption.
            if (Form == null || FormStep < 1 || FormStep > Form.Pages.Count) return;

            // Steps count from 1, so step 2 reads Pages[1].
            var page = Form.Pages[FormStep - 1];
            PageCaption = page.Caption;
            foreach (var fieldset in page.FieldSets)
            {
                var fieldsetVm = new FieldsetViewModel { Caption = fieldset.Caption };
                foreach (var field in fieldset.Fields)
                {
                    var recordField = Record == null ? null : Record.GetRecordField(field.Id);
                    // Empty field messages fall back to the form-wide ones, and the field caption
                    // fills {0}; a field with no stored value gets an empty list.
                    fieldsetVm.Fields.Add(new FieldViewModel
                    {
                        Id = field.Id.ToString(),
                        Name = field.Caption,
                        Field = field,
                        RequiredErrorMessage = string.Format((string.IsNullOrEmpty(field.RequiredErrorMessage) ? Form.RequiredErrorMessage : field.RequiredErrorMessage).ParsePlaceHolders(), field.Caption),
                        InvalidErrorMessage = string.Format((string.IsNullOrEmpty(field.InvalidErrorMessage) ? Form.InvalidErrorMessage : field.InvalidErrorMessage).ParsePlaceHolders(), field.Caption),
                        RecordValues = recordField != null ? recordField.Values : new List<object>()
                    });
                }
                FieldSets.Add(fieldsetVm);
            }
        }
    }
}
