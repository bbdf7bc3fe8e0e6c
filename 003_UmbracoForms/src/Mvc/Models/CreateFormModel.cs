/*
 * Input for creating a form: Name is required, and Template is left out of scaffolded editors.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Umbraco.Forms.MVC.Models
{
    public class CreateFormModel
    {
        [Required]
        public string Name { get; set; }
        [ScaffoldColumn(false)]
        public string Template { get; set; }
    }
}
