/*
 * Registers the form picker as a parameter editor. The attribute's last id is the one the form
 * picker property editor is registered under, which links the two. The constructor only hands the
 * factory to the base.
 */
using System.ComponentModel.DataAnnotations;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Gather;
using Umbraco.Cms.Web.Model.BackOffice.ParameterEditors;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.PetaPoco.Pocos;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.MVC.ParameterEditors.FormPicker
{
    [ParameterEditor("22A7C8F7-9CD5-43D3-9900-45F97ECF80F8", "FormPicker", "Form picker", "F8FDF40E-E4A4-4CA2-B44D-B7BFD450F337")]
	public class FormPickerEditor : ParameterEditor
    {
        public FormPickerEditor(IPropertyEditorFactory propertyEditorFactory)
            : base(propertyEditorFactory)
        {
            
        }
	}
}
