using System.Linq;
using System.Web.UI;

namespace Umbraco.Forms.UI.Webservices
{
    /// <summary>
    /// Registers the script services of the forms section with the page's ScriptManager, so the client proxies
    /// UmbracoContour.Webservices.Designer, .Forms and .Workflows exist on the page.
    /// </summary>
    public static class AjaxHelpers
    {
        public static void EnsureDesignerCalls(Page page)
        {
            EnsureService(page, Config.DesignerWebservicePath);
        }

        public static void EnsureFormCalls(Page page)
        {
            EnsureService(page, Config.FormWebservicePath);
        }

        public static void EnsureWorkflowCalls(Page page)
        {
            EnsureService(page, Config.WorkflowWebservicePath);
        }

        private static void EnsureService(Page page, string path)
        {
            string url = umbraco.GlobalSettings.Path + "/" + path;
            ScriptManager manager = ScriptManager.GetCurrent(page);
            if (!manager.Services.Any(s => s.Path == url))
                manager.Services.Add(new ServiceReference(url));
        }
    }
}
