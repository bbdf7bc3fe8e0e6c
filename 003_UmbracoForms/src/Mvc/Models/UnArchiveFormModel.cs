/*
 * Dialog model for restoring an archived form, holding the form and its id.
 */
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using System;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.MVC.Models
{
	public class UnArchiveFormModel : DialogModel
	{
		public UnArchiveFormModel()
		{}

        public Form Form { get; set; }
        public Guid Id { get; set; }
	}
}
