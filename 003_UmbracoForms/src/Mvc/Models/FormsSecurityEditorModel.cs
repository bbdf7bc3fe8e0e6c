/*
 * Backs the back-office editor for form security. It carries four permission flags, a user id and
 * the list of forms with their security data. Both constructors populate the UI elements with only
 * a save button. BindModel lets the model updater fill the properties from the request with no
 * prefix.
 */
namespace Umbraco.Forms.MVC.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Umbraco.Cms.Web.Model.BackOffice;
    using Umbraco.Cms.Web.Model.BackOffice.Editors;
    using Umbraco.Cms.Web.Model.BackOffice.UIElements;
    using Umbraco.Forms.Data.Storage;
    using Umbraco.Forms.Data.PetaPoco.Pocos;
    using Umbraco.Framework;

    public class FormsSecurityEditorModel : EditorModel, IModelBindAware
	{
		/// <summary>
		/// Chains to the parameterless constructor first, so the UI elements exist before the id is
		/// checked and assigned.
		/// </summary>
		public FormsSecurityEditorModel(HiveId id)
			: this()
		{
			Mandate.ParameterNotEmpty(id, "id");

			base.Id = id;
		}

		public FormsSecurityEditorModel()
		{
			PopulateUIElements();
		}

		public void BindModel(IModelUpdator modelUpdator)
		{
			Mandate.ParameterNotNull(modelUpdator, "updator");
			modelUpdator.BindModel(this, String.Empty);
		}

		/// <summary>
		/// Add/Populates the UIElements for form settings
		/// </summary>
		/// <remarks>
		/// Don't need a Delete UIElement as the editor for forms can't delete forms
		/// </remarks>
		protected void PopulateUIElements()
		{
			UIElements.Clear();
			UIElements.Add(new SaveButtonUIElement());
		}

        [Display(Name="Manage DataSources")]
        public bool ManageDataSources { get; set; }

        [Display(Name = "Manage PreValueSources")]
        public bool ManagePreValueSources { get; set; }

        [Display(Name = "Manage Workflows")]
        public bool ManageWorkflows { get; set; }

        [Display(Name = "Manage Forms")]
        public bool ManageForms { get; set; }

        public HiveId UserId { get; set; }

        /// <summary>
        /// Opens a new FormStorage on every read and disposes it after fetching, so each access
        /// queries storage again.
        /// </summary>
        public List<UFForm> AllForms
        {
            get
            {
                var store = new FormStorage();
                var forms = store.GetFormsSecurityData();
                store.Dispose();
                return forms;
            }
        }
	}
}
