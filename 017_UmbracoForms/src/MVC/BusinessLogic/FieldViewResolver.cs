/*
 * Resolves the view path for a form field by checking for a file under the form's own folder, then
 * under the shared FieldTypes folder. If neither exists on disk, it looks up a registered field
 * type whose name matches the requested view and retries with that type's view name. When nothing
 * matches, it logs and throws a FileNotFoundException listing the paths tried in that call. File
 * checks go through HttpContext.Current, so callers need a live request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Umbraco.Core.Logging;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Mvc.BusinessLogic
{
    [Obsolete("Use the the formthemeresolver instead")]
    public class FieldViewResolver
    {
        public static string GetFieldView(string formId, string viewName, string fieldName)
        {
            var cleanedUpViewName = CleanUpViewName(viewName);

            // The form-specific location is tried first, so a view placed in the form's folder
            // overrides the shared field type view of the same name.
            var viewPath = string.Format("{0}/{1}/{2}", Config.ViewsPath, formId, cleanedUpViewName);

            //To keep track of possible paths
            var possiblePaths = new List<string> {viewPath};

            if (File.Exists(HttpContext.Current.Server.MapPath(viewPath)))
            {
                return viewPath;
            }
            else
            {
                viewPath = string.Format("{0}/FieldTypes/{1}", Config.ViewsPath, cleanedUpViewName);
                possiblePaths.Add(viewPath);

                if (File.Exists(HttpContext.Current.Server.MapPath(viewPath)))
                {
                    return viewPath;
                }

                // The name match ignores case, and SingleOrDefault throws if two providers match.
                // A match re-enters GetFieldView through the FieldType overload using that type's
                // FieldTypeViewName.
                FieldType fieldType = new FieldTypeProviderCollection().GetProviders().SingleOrDefault(x => x.Name.ToLower() == viewName.ToLower());
                if (fieldType != null)
                {
                    return GetFieldView(formId, fieldType, fieldName);
                }
                // Only the paths from this call are listed, each on its own line after the header,
                // because a recursive call builds its own list.
                string errorMessage = string.Format("Unable to find the default fieldtype view '{0}'. Paths attempted: \r\n", viewName);
                foreach (var possiblePath in possiblePaths)
                {
                    errorMessage = string.Format("{0}{1}\r\n", errorMessage, possiblePath);
                }

                // The same exception object is logged and then thrown, so the log entry and the
                // caller see identical details.
                var ex = new System.IO.FileNotFoundException(errorMessage, viewName);
                LogHelper.Error<FieldViewResolver>(errorMessage, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Drops every space and lowercases, so "Text Box" becomes "textbox". Null or empty input
        /// gives an empty string rather than throwing.
        /// </summary>
        public static string CleanUpViewName(string viewName)
        {
            if (!String.IsNullOrEmpty(viewName))
            {
                return viewName.Replace(" ", string.Empty).ToLower();
            }

            return string.Empty;
        }

        public static string GetFieldView(string formId, FieldType fieldType, string fieldName)
        {
            return GetFieldView(formId, fieldType.FieldTypeViewName, fieldName);
        }
    }
}
