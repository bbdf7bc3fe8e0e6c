/*
 * Contract for a form's display and validation settings. These cover stylesheet and label
 * visibility, required-field indication, error and submit messages, manual approval, local record
 * storage and autocomplete. Save returns a bool, and Set takes a Form and returns a Form.
 */
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Core
{
    public interface IFormSettings
    {
        bool DisableStylesheet { get; set; }
        bool HideFieldValidationLabels { get; set; }
        string Indicator { get; set; }
        string InvalidErrorMessage { get; set; }
        bool ManualApprove { get; set; }
        FormFieldIndication MarkFieldsIndicator { get; set; }
        string MessageOnSubmit { get; set; }
        string RequiredErrorMessage { get; set; }
        bool ShowValidationSummary { get; set; }
        bool StoreRecordsLocally { get; set; }
        string AutocompleteAttribute { get; set; }

        bool Save();

        Form Set(Form form);
    }
}
