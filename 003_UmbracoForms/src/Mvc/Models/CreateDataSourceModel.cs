/*
 * Input for creating a data source; validation fails when Name is null or empty.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Umbraco.Forms.MVC.Models
{
    public class CreateDataSourceModel
    {
        [Required]
        public string Name { get; set; }
    }
}
