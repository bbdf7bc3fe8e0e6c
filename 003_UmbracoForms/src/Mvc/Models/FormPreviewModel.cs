/*
 * Holds a form Guid together with a MacroContents string for a preview view.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace Umbraco.Forms.MVC.Models
{
    public class FormPreviewModel
    {
        public Guid Guid { get; set; }
        public string MacroContents { get; set; }
    }
}
