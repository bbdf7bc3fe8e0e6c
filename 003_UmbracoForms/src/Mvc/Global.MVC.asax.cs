/*
 * ASP.NET application class whose start handler is empty, so nothing is registered at startup
 * here.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using ClientDependency.Core;
using Umbraco.Cms.Web.Routing;

namespace Umbraco.Forms.MVC
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
        }
    }
}
