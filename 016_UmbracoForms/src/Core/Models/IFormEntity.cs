/*
 * Describes the stored shape of a form. It covers display labels and messages, validation and
 * styling switches, and what happens on submit. It also holds the ordered list of pages, the
 * attached workflow entities, an optional data source definition and an optional folder id.
 * Through IRememberBeingDirty it also exposes tracking of which properties changed.
 */
using System;
using System.Collections.Generic;
using Umbraco.Core.Models.Entities;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Models
{
    public interface IFormEntity : IEntity, IRememberBeingDirty
    {
        string CssClass { get; set; }
        FormDataSourceDefinition DataSource { get; set; }
        bool DisableDefaultStylesheet { get; set; }
        FormFieldIndication FieldIndicationType { get; set; }
        int GoToPageOnSubmit { get; set; }
        bool HideFieldValidation { get; set;}
        string Indicator { get; set; }
        string InvalidErrorMessage { get; set; }
        bool ManualApproval { get; set; }
        string MessageOnSubmit { get; set; }
        string Name { get; set; }
        string NextLabel { get; set; }
        List<Page> Pages { get; set; }
        string PrevLabel { get; set; }
        string RequiredErrorMessage { get; set; }
        bool ShowValidationSummary { get; set; }
        bool StoreRecordsLocally { get; set; }
        string AutocompleteAttribute { get; set; }
        string SubmitLabel { get; set; }
        bool UseClientDependency { get; set; }
        /// <summary>
        /// Holds IWorkflowEntity records, each of which carries its own FormId linking it back to a
        /// form.
        /// </summary>
        List<IWorkflowEntity> Workflows { get; set; }
        string XPathOnSubmit { get; set; }
        Guid? FolderId { get; set; }
    }
}
