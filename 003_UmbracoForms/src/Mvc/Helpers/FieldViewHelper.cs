/*
 * Picks the Razor view for a form field, checking the most specific location first. It tries a
 * view in the form's field folder, then a form-level view for the field type, then the shared
 * partial.
 */
using System;
using System.IO;
using System.Web;

namespace Umbraco.Forms.MVC.Helpers
{
    public class FieldViewHelper
    {
        public static string GetFieldView(Guid formId, string viewName, string fieldName)
        {
            // Existence is tested on the mapped root-relative path, but the returned path is
            // app-relative with "~". Example: with no custom files, viewName Textfield resolves to
            // ~/App_Plugins/Packages/Contour/Views/Partial/Fieldtype.Textfield.cshtml.
            if (File.Exists(HttpContext.Current.Server.MapPath(String.Format("/App_Plugins/Packages/Contour/Views/Forms/{0}/{1}/view.cshtml", formId, fieldName))))
            {
                return String.Format("~/App_Plugins/Packages/Contour/Views/Forms/{0}/{1}/view.cshtml", formId, fieldName);
            }
            else if (File.Exists(HttpContext.Current.Server.MapPath(String.Format("/App_Plugins/Packages/Contour/Views/Forms/{0}/Fieldtype.{1}.cshtml", formId, viewName))))
            {
                return String.Format("~/App_Plugins/Packages/Contour/Views/Forms/{0}/Fieldtype.{1}.cshtml", formId, viewName);
            }
            else
            {
                return String.Format("~/App_Plugins/Packages/Contour/Views/Partial/Fieldtype.{0}.cshtml", viewName);
            }
        }
    }
}
