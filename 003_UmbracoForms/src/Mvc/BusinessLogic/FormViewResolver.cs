/*
 * Chooses the script view for a form: the form's own Script.cshtml under the views folder if that
 * file exists, otherwise the shared Script.cshtml.
 */
using System;
using System.IO;
using System.Web;

namespace Umbraco.Forms.Mvc.BusinessLogic
{
    public class FormViewResolver
    {
        public static string GetScriptView(Guid formId)
        {
            if(File.Exists(HttpContext.Current.Server.MapPath(String.Format("{0}/Forms/{1}/Script.cshtml", Config.ViewsPath, formId))))
                return String.Format("{0}/Forms/{1}/Script.cshtml", Config.ViewsPath, formId);
            else
                return String.Format("{0}/Script.cshtml", Config.ViewsPath);
        }
    }
}
