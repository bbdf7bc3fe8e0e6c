/*
 * Dialog model carrying a Form and its Guid; the empty constructor sets neither.
 */
using System;
using System.Web;
using Umbraco.Forms.Core;
using Umbraco.Cms.Web.Model.BackOffice.Editors;

namespace Umbraco.Forms.MVC.Models
{
    public class ArchiveFormModel : DialogModel
    {
        public ArchiveFormModel()
        {
        }

        public Form Form { get; set; }
        public Guid Id { get; set; }
    }
}
