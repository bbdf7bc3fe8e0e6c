/*
 * Backs the back-office editor for a prevalue source: its name, type id, guid and stored settings.
 * Construction gives it a single save button, and BindModel fills it from the request with no
 * prefix. The Prevalues property uses Type and PreValueSource to load preview values from the
 * matching provider.
 */
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using System;
using System.Collections.Generic;
using Umbraco.Cms.Web.Model.BackOffice.UIElements;
using Umbraco.Framework;
using System.ComponentModel.DataAnnotations;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.MVC.Models
{
	public class PrevalueSourceEditorModel : EditorModel, IModelBindAware
	{
		public PrevalueSourceEditorModel(HiveId id)
			: this()
		{
			Mandate.ParameterNotEmpty(id, "id");

			base.Id = id;

		}

		public PrevalueSourceEditorModel()
		{
			PopulateUIElements();
		}

		public void BindModel(IModelUpdator modelUpdator)
		{
            Mandate.ParameterNotNull(modelUpdator, "updator");
            modelUpdator.BindModel(this, String.Empty);
		}

		/// <summary>
		/// Add/Populates the UIElements for prevalues
		/// </summary>
		/// <remarks>
		/// Don't need a Delete UIElement as the editor can't delete prevalues
		/// </remarks>
		protected void PopulateUIElements()
		{
			UIElements.Clear();
			UIElements.Add(new SaveButtonUIElement());
		}

        /// <summary>
        /// Name and Type carry required-field messages that are checked when the model is
        /// validated.
        /// </summary>
        [Required(ErrorMessage="Name is required.")]
        public string Name { get; set; }

        [Required(ErrorMessage="Type is required.")]
        public Guid Type { get; set; }
        public Guid Guid { get; set; }
        public FieldPreValueSource PreValueSource { get; set; }
        public string Submit { get; set; }

        /// <summary>
        /// Looks up the provider registered for Type, loads it with the stored PreValueSource
        /// settings and asks for values with a null argument. Any exception along the way is
        /// swallowed and an empty list is returned instead.
        /// </summary>
        public List<PreValue> Prevalues
        {
            get
            {
                try
                {
                    var s = Umbraco.Forms.Core.Providers.FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(this.Type);
                    s.LoadSettings(this.PreValueSource);
                    return s.GetPreValues(null);
                }
                catch { }
                return new List<PreValue>();
            }
        }
	}
}
