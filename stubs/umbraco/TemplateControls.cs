// Stand-in for the CMS host's template controls (umbraco.presentation.templateControls): the macro tag of a page.
// Not the host itself.
using System.Web.UI.WebControls;

namespace umbraco.presentation.templateControls
{
    /// <summary>Renders the macro of Alias with the tag's other attributes as its parameters.</summary>
    public partial class Macro : WebControl
    {
        public string Alias { get; set; }
    }
}
