/*
 * Renders an MVC controller action into a string from a web-pages helper. The response output is
 * captured, and a fresh route carries the given controller and action. The action then runs in a
 * request context whose HTTP method is forced to GET, unless a matching, anti-forgery-valid POST
 * for this form arrived. Node and Parameter read back the two view-data entries the renderer
 * passes to the controller, returning null when absent.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;
using Umbraco.Forms.Mvc.Bridge.Web;

namespace Umbraco.Forms.Mvc.Bridge.Html
{
    public static class MvcBridgeExtensions
    {
        public static object Node(this WebViewPage viewpage)
        {
            return viewpage.ViewData.ContainsKey("UmbracoNode") ? viewpage.ViewData["UmbracoNode"] : null;
        }

        public static object Parameter(this WebViewPage viewpage)
        {
            return viewpage.ViewData.ContainsKey("UmbracoParameter") ? viewpage.ViewData["UmbracoParameter"] : null;
        }

        public static IHtmlString RenderMvcAction(this System.Web.WebPages.Html.HtmlHelper helper, string action, string controller, string formId, string antiForgeryToken = "", object node = null, object parameter = null)
        {

            // Capture output of action
            RequestContext ctx = HttpContext.Current.Request.RequestContext;
            if (ctx != null)
            {
                // The return inside this block reads the captured text before Dispose restores the
                // original output.
                using (var capture = new CaptureContext(ctx.HttpContext))
                {
                    RouteData routeData = new RouteData(ctx.RouteData.Route, ctx.RouteData.RouteHandler);

                    // Update request data with overridden values for "controller" and "action"
                    if (routeData.Values.ContainsKey("controller"))
                        routeData.Values.Add("controller", controller);
                    else
                        routeData.Values["controller"] = controller;

                    if (routeData.Values.ContainsKey("action"))
                        routeData.Values.Add("action", action);
                    else
                        routeData.Values["action"] = action;

                    string method = "GET";

                    // A POST is passed through only for the form it came from: the request must
                    // carry the token field and a FormId equal to formId. Example: with two forms
                    // on one page, a post from form A leaves form B rendered as a GET.
                    if (ctx.HttpContext.Request.HttpMethod == "POST" && ctx.HttpContext.Request.Form.AllKeys.Contains("__RequestVerificationToken") && ctx.HttpContext.Request.Form.AllKeys.Contains("FormId") && ctx.HttpContext.Request["FormId"] == formId)
                    {
                        // A failed anti-forgery check is swallowed, leaving method as GET so the
                        // form renders again instead of throwing.
                        try
                        {
                            AntiForgery.Validate();
                            method = "POST";
                        }
                        catch
                        {
                        }
                    }

                    OverrideRequestHttpContextWrapper httpContextWrapper = new OverrideRequestHttpContextWrapper(HttpContext.Current, method);

                    RequestContext requestContext = new RequestContext(httpContextWrapper, routeData);

                    // Renders the specified action as HTML (as a string)
                    IControllerFactory controllerFactory = ControllerBuilder.Current.GetControllerFactory();

                    // Controllers that are not a ControllerBase yield null here and are rejected,
                    // since ViewData is needed below.
                    ControllerBase controllerInstance = controllerFactory.CreateController(requestContext, controller) as ControllerBase;

                    if (controllerInstance == null)
                    {
                        throw new InvalidOperationException("controllerInstance is null");
                    }

                    //pass the umbraco node & parameter along 
                    controllerInstance.ViewData["UmbracoNode"] = node;
                    controllerInstance.ViewData["UmbracoParameter"] = parameter;

                    try
                    {
                        ((IController)controllerInstance).Execute(requestContext);
                    }
                    finally
                    {
                        // Releasing in finally returns the controller to the factory even when the
                        // action throws.
                        controllerFactory.ReleaseController(controllerInstance);
                    }

                    // Retrieve rendered action from the TextWriter object
                    return helper.Raw(capture.GetOutput());
                }
            }
            return helper.Raw("");
        }
    }
}
