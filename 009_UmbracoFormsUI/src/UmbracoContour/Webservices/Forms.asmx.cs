/*
 * A single script-callable method that loads a stored form by its guid string and returns its
 * Name. The using block disposes the storage even when the guid is invalid or the lookup throws.
 */
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;

namespace UmbracoContour.Webservices
{
    /// <summary>
    /// Summary description for Forms
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class Forms : System.Web.Services.WebService
    {
        [WebMethod]
        [ScriptMethod]
        public string GetFormName(string guid)
        {
            using (var service = new FormStorage())
            {
                var form = service.GetForm(new Guid(guid));

                return form.Name;
            }
        }
    }
}
