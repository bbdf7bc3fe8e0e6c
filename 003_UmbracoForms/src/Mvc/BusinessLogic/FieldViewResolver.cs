/*
 * Picks the Razor view path for a form field. It prefers a view named after the field in the
 * form's folder, then a field-type view in that folder, then the shared field-type view.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Umbraco.Forms.Mvc.BusinessLogic
{
    public class FieldViewResolver
    {
        public static string GetFieldView(Guid formId, string viewName, string fieldName)
        {
            // Names are cut to 75 characters before cleaning, so the field-named file is at most
            // 75 characters long.
            if (fieldName.Length > 75) fieldName = fieldName.Substring(0, 75);
            viewName = FolderName(viewName);
            if(File.Exists(HttpContext.Current.Server.MapPath(String.Format("{0}/Forms/{1}/{2}.cshtml", Config.ViewsPath, formId, FolderName(fieldName)))))
                return String.Format("{0}/Forms/{1}/{2}.cshtml", Config.ViewsPath, formId, FolderName(fieldName));
            else if(File.Exists(HttpContext.Current.Server.MapPath(String.Format("{0}/Forms/{1}/Fieldtype.{2}.cshtml", Config.ViewsPath, formId, viewName))))
                return String.Format("{0}/Forms/{1}/Fieldtype.{2}.cshtml", Config.ViewsPath, formId, viewName);
            else
                return String.Format("{0}/Fieldtype.{1}.cshtml", Config.ViewsPath, viewName);
        }
        public static string FolderName(string caption)
        {
            if (!string.IsNullOrEmpty(caption))
            {
                // Example: "Email Address!" becomes "emailaddress"; letters, digits and
                // underscores survive.
                return Regex.Replace(caption, @"\W*", "").ToLower();
            }
            return string.Empty;
        }
    }
}
