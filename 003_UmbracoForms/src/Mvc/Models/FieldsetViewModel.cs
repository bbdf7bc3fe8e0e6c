/*
 * Groups field view models under a caption; the constructor starts Fields as an empty list, so
 * views can loop over it without a null check.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;
using Umbraco.Forms.MVC.Models;

namespace Umbraco.Forms.Mvc.Models
{
    public class FieldsetViewModel
    {
        public string Caption { get; set; }
        public IList<FieldViewModel> Fields { get; set; }

        public FieldsetViewModel()
        {
            Fields = new List<FieldViewModel>();
        }
    }
}
