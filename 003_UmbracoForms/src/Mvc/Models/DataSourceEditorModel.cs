/*
 * Editor model for a data source. Name and Type are validated, while the other properties carry
 * the source's Guid, the posted Submit value, the loaded FormDataSource and a settings flag. Its
 * toolbar holds only a Save button, and BindModel fills the model from posted values with no
 * prefix.
 */
using System;
using System.Web;
using Umbraco.Framework;
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Model.BackOffice.UIElements;
using System.ComponentModel.DataAnnotations;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.MVC.Models
{
    public class DataSourceEditorModel : EditorModel, IModelBindAware
    {
        /// <summary>
        /// Chains to the parameterless constructor, so the toolbar is built before Mandate rejects
        /// an empty id.
        /// </summary>
        public DataSourceEditorModel(HiveId id)
            : this()
        {
            Mandate.ParameterNotEmpty(id, "id");
            Id = id;
        }

        public DataSourceEditorModel()
        {
            PopulateUIElements();
        }

        public void BindModel(IModelUpdator modelUpdator)
        {
            Mandate.ParameterNotNull(modelUpdator, "updator");
            modelUpdator.BindModel(this, string.Empty);
        }

        /// <summary>
        /// Clears any elements the base class supplied, so Save is the only toolbar item.
        /// </summary>
        protected void PopulateUIElements()
        {
            //Clear all UI elements, add save
            UIElements.Clear();
            UIElements.Add(new SaveButtonUIElement());
        }

        [Required(ErrorMessage="Name is required.")]
        public string Name { get; set; }

        [Required(ErrorMessage = "Type is required.")]
        public Guid Type { get; set; }

        public Guid Guid { get; set; }

        public string Submit { get; set; }

        public FormDataSource DataSource { get; set; }

        public bool ValidSettings { get; set; }
    }
}
