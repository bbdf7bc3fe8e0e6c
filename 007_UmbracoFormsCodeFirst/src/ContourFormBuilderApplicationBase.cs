/*
 * Registers the code-first HTTP module under a fixed name and its assembly-qualified type name
 * through WebConfigManager.AddHttpModule whenever this application base is constructed.
 */
using System.Web;
using System.Web.Routing;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.CodeFirst
{
    public class ContourFormBuilderApplicationBase : umbraco.BusinessLogic.ApplicationBase
    {
        public ContourFormBuilderApplicationBase()
        {
            WebConfigManager.AddHttpModule("ContourFormBuilderHttpModule", "Umbraco.Forms.CodeFirst.ContourFormBuilderHttpModule, Umbraco.Forms.CodeFirst");
        }
    }
}
