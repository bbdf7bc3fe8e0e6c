/*
 * Sends back-office Forms plugin URLs to the Record controller, with action defaulting to Index
 * and id optional.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Umbraco.Forms.Web.App_Start
{
	public class RouteConfig
	{
		public static void RegisterRoutes(RouteCollection routes)
		{
			routes.MapRoute("UmbracoForms_RecordRoute",
					"umbraco/backoffice/Plugins/Forms/{action}/{id}",
					new {controller = "Record", action = "Index", id = UrlParameter.Optional});
		}
	}
}
