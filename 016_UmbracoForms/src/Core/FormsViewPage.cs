using Umbraco.Forms.Core.Models;
using Umbraco.Web.Mvc;

namespace Umbraco.Forms.Core
{
    /// <summary>
    /// A specific view page for a Forms to be rendered in the FrontEnd
    /// </summary>
    public class FormsViewPage : UmbracoViewPage<FormsHtmlModel>
    {
        /// <summary>
        /// Left empty so the page writes nothing by itself; derived views supply the rendered
        /// markup.
        /// </summary>
        public override void Execute()
        {
        }
    }
}
