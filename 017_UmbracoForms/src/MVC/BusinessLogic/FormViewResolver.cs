/*
 * Picks the script view for a form. It uses Forms/{formId}/Script.cshtml under the views path when
 * that file exists on disk, and otherwise falls back to the shared Script.cshtml at the views
 * root.
 */
using System;
using System.IO;
using System.Web;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Mvc.BusinessLogic
{
    [Obsolete("Use the formthemeresolver instead")]
    public class FormViewResolver
    {
        public static string GetScriptView(Guid formId)
        {
            if(File.Exists(HttpContext.Current.Server.MapPath(string.Format("{0}/Forms/{1}/Script.cshtml", Config.ViewsPath, formId))))
            {
                return string.Format("{0}/Forms/{1}/Script.cshtml", Config.ViewsPath, formId);
            }
            return string.Format("{0}/Script.cshtml", Config.ViewsPath);
        }
    }
}
