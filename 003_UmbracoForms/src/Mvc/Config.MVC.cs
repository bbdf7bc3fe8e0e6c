/*
 * Holds fixed identifiers for the forms back office and reads form templates from disk. Templates
 * are .ucf XML files in the templates folder under the configured forms path. GetTemplates lists
 * their names and GetFormTemplate loads one by name and imports it as a form. Both resolve that
 * folder through the current HTTP request, so they can only run while a request is being handled.
 */
namespace Umbraco.Forms.MVC {
    using System.Collections.Generic;
    using System.Linq;
    using Umbraco.Forms.Core;
    using Umbraco.Forms.Core.Providers;


    public class Config {

        //Default Tree RootNodeIds
        public const string FormTreeRootNodeId = "607671AF-475A-49C0-BDA9-782C687595A7";
        public const string DataSourceTreeRootNodeId = "A0113F8C-C71C-4885-BC7C-63B51E5B5599";
        public const string PrevalueSourceTreeRootNodeId = "7A9C48F1-CA2F-4868-94C0-019762CA05E0";

        //Default Editor ControllerIds
        public const string FormEditorControllerId = "CD0D59B9-3F59-488B-B4E3-CCE4F217A458";
        public const string EntriesEditorControllerId = "402639EB-159E-453D-A685-4B9B8530430C";
        public const string WorkflowEditorControllerId = "4039EA90-2242-46CC-A250-BD98173C8192";
        public const string DashboardEditorControllerId = "D226A2D9-A9FE-4CEA-A63D-E786035397E3";
        public const string PrevalueSourceEditorControllerId = "9E06A621-F824-4A98-9F81-70E1AD61AF36";
        public const string DataSourceEditorControllerId = "FF4FB268-2778-4B3C-AB82-CE317B7BB2F0";
        public const string FormSecurityEditorControllerId = "DA750B28-5EED-4C1A-9FE4-D2CFC799A956";
        
        //Default Property Editors
        public const string FormPickerPropertyEditorId = "F8FDF40E-E4A4-4CA2-B44D-B7BFD450F337";

        //Default FieldTypeids
        public const string DefaultBitFieldType = "D5C0C390-AE9A-11DE-A69E-666455D89593";
        public const string DefaultDateTimeFieldType = "F8B4C3B8-AF28-11DE-9DD8-EF5956D89593";
        public const string DefaultIntegerFieldType = "3F92E01B-29E2-4a30-BF33-9DF5580ED52C";
        public const string DefaultLongStringFieldType = "023F09AC-1445-4bcb-B8FA-AB49F33BD046";
        public const string DefaultStringFieldType = "3F92E01B-29E2-4a30-BF33-9DF5580ED52C";

        #region Templates
        /// <summary>
        /// Gets the templates.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetTemplates() {
            var templates = new List<string>();

            // If the templates folder does not exist, the method returns an empty list rather than
            // throwing.
            var dirInfo = new System.IO.DirectoryInfo(System.Web.HttpContext.Current.Server.MapPath(Configuration.Path + "/templates/"));
            if (dirInfo.Exists) {
                var files = dirInfo.GetFiles("*.ucf");

                foreach (var file in files) {
                    // Drops the four-character ".ucf" extension, so "contact.ucf" becomes
                    // "contact", the bare name that GetFormTemplate expects.
                    templates.Add(file.Name.Substring(0, file.Name.Length - 4));
                }
            }
            return templates;
        }

        /// <summary>
        /// Gets the form template.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static Core.Form GetFormTemplate(string name) {
            var dirInfo = new System.IO.DirectoryInfo(System.Web.HttpContext.Current.Server.MapPath(Configuration.Path + "/templates/"));
            var files = dirInfo.GetFiles("*.ucf"); 
            // The extension is appended here, so callers pass the bare name as returned by
            // GetTemplates.
            name = name + ".ucf";
            // The match is exact and case-sensitive, and First throws InvalidOperationException
            // when no file matches. The folder's existence is not checked, so a missing folder
            // makes GetFiles throw.
            var file1 = files.Where(x => x.Name == name).First();
            var doc = new System.Xml.XmlDocument();
            doc.Load(file1.FullName);
            return Data.ImportExportHelper.ImportFormFromXml(doc, false);
        }
        #endregion

        /// <summary>
        /// Passes straight through to the core configuration and adds no lookup logic of its own.
        /// </summary>
        public static string GetSetting(string key) {
            return Configuration.GetSetting(key);
        }

    }
}
