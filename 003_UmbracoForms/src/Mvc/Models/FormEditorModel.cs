/*
 * Editor model for the form designer: form settings bound from posted values, the loaded Form, and
 * the field type providers the view offers. Either constructor builds the toolbar first, so each
 * instance carries Save and Preview buttons. It also carries a workflow button when the current
 * user may manage workflows. FieldTypes and FieldTypesWithSettings query the provider collection
 * on every read instead of storing a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Framework;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Model.BackOffice.UIElements;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;
using System.ComponentModel.DataAnnotations;
using Umbraco.Framework.Xml.DataAnnotations;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.MVC.Models
{
    public class FormEditorModel : EditorModel, IModelBindAware
    {
        /// <summary>
        /// The toolbar is built by the chained constructor before Mandate rejects an empty id.
        /// </summary>
        public FormEditorModel(HiveId id)
            : this()
        {
            Mandate.ParameterNotEmpty(id, "id");
            Id = id;
        }

        public FormEditorModel()
        {
            PopulateUIElements();
        }

        public void BindModel(IModelUpdator modelUpdator)
        {
            Mandate.ParameterNotNull(modelUpdator, "updator");
            modelUpdator.BindModel(this, string.Empty);
        }

        /// <summary>
        /// Toolbar order is Save, separator and Preview. When the user may manage workflows, a
        /// second separator and the workflow button follow, so that user sees five elements instead
        /// of three.
        /// </summary>
        protected void PopulateUIElements()
        {
            //Clear all UI elements, add save & view
            UIElements.Clear();
            UIElements.Add(new SaveButtonUIElement());
            UIElements.Add(new SeperatorUIElement());
            UIElements.Add(new ButtonUIElement() { Alias = "PreviewForm", Title = "Preview form", CssClass = "preview-form-button toolbar-button", AdditionalData = new Dictionary<string, string> { { "id", "submit_PreviewForm" }, { "name", "submit.PreviewForm" } } });

            if (Security.CanCurrentUserManageWorkflows())
            {
                UIElements.Add(new SeperatorUIElement());
                UIElements.Add(new ButtonUIElement() { Alias = "EditFormWorkflows", Title = "Edit form workflows", CssClass = "edit-formworkflows-button toolbar-button", AdditionalData = new Dictionary<string, string> { { "id", "submit_EditFormWorkflows" }, { "name", "submit.EditFormWorkflows" } } });
            }
        }

        /// <summary>
        /// Display names give the view its field labels, so FormName is shown as Name.
        /// </summary>
        [Display(Name="Name")]
        public string FormName { get; set; }
        public Guid Guid { get; set; }
        [Display(Name="Manual approval")]
        public bool ManualApproval { get; set; }
        [Display(Name = "Disable default stylesheet")]
        public bool DisableDefaultStylesheet { get; set; }
        [Display(Name="Mark fields")]
        public FormFieldIndication MarkFields { get; set; }
        public string MarkFieldsValue { get; set; }
        public string Indicator { get; set; }
        [Display(Name="Required error message")]
        public string RequiredErrorMessage { get; set; }
        [Display(Name="Invalid error message")]
        public string InvalidErrorMessage { get; set; }
        [Display(Name="Show validation summary")]
        public bool ShowValidationSummary { get; set; }
        [Display(Name="Hide field validation labels ")]
        public bool HideFieldValidationLabels { get; set; }
        [Display(Name = "Message on submit")]
        public string MessageOnSubmit { get; set; }
        [Display(Name = "Send to page")]
        public HiveId SendToPage { get; set; }
        [Display(Name="Store records locally")]
        public bool StoreRecordsLocally { get; set; }
        public string Design { get; set; }
        public int ActiveDesignStep { get; set; }

        public Form Form { get; set; }

        public List<FieldType> FieldTypes {
            get {
                return Umbraco.Forms.Core.Providers.FieldTypeProviderCollection.Instance.GetProviders();
            }
        }
        /// <summary>
        /// Filters providers by HasSettings and copies the result with ToList, so each read returns
        /// a new list.
        /// </summary>
        public List<FieldType> FieldTypesWithSettings {
            get
            {
                return Umbraco.Forms.Core.Providers.FieldTypeProviderCollection.Instance.GetProviders().Where(ft => ft.HasSettings()).ToList();
            }
        }

    }
}
