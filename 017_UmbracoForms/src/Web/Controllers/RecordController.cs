/*
 * Returns the Forms record view from a fixed path, passing it no model.
 */
using System.Web.Mvc;
using Umbraco.Forms.Core.Models;
using Umbraco.Web.Mvc;

namespace Umbraco.Forms.Web.Controllers
{
	public class RecordController : UmbracoAuthorizedController 
	{
		public ActionResult EditRecord()
		{
			return View("~/Views/Forms/Record.cshtml");
		}
	}
}
