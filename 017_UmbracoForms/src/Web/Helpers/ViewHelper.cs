using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Umbraco.Forms.Web.Helpers
{
    public class ViewHelper
    {
        /// <summary>Renders the partial view at viewPath with the model into a string, in the current request.</summary>
        public static string RenderPartialViewToString(string viewPath, object model)
        {
            var routeData = new RouteData();
            routeData.Values["controller"] = "ViewHelper";
            var controllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), routeData, new RenderController());
            var view = ViewEngines.Engines.FindPartialView(controllerContext, viewPath).View;
            using (var writer = new StringWriter())
            {
                var viewContext = new ViewContext(controllerContext, view, new ViewDataDictionary(model), new TempDataDictionary(), writer);
                view.Render(viewContext, writer);
                return writer.ToString();
            }
        }

        /// <summary>The controller the views are rendered for.</summary>
        private class RenderController : Controller { }
    }
}
