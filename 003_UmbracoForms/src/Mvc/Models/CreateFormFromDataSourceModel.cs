/*
 * Input for creating a form from a data source: a Name that is required, with its own error
 * message, plus the source's Guid and object.
 */
using System;
using System.Web;
using Umbraco.Forms.Core;
using System.ComponentModel.DataAnnotations;

namespace Umbraco.Forms.MVC.Models
{
    public class CreateFormFromDataSourceModel
    {
        [Required(ErrorMessage = "Name is required.")]
        public string Name { get; set; }

        public Guid DataSourceGuid { get; set; }

        public FormDataSource DataSource { get; set; }
    }
}
