/*
 * Dialog model for importing a form, holding the form and whether the import happened.
 */
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.MVC.Models
{
	public class ImportFormModel : DialogModel
	{
		public ImportFormModel()
		{}

        public Form Form { get; set; }
		public bool Imported { get; set; }
	}
}
