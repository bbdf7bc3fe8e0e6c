/*
 * Constants and helpers for the forms plugin's back-office UI: plugin-relative paths to edit
 * pages, web services and templates, tree and menu icon names, and default field type ids. The
 * template helpers map the templates folder under the Umbraco path on every call and list its .ucf
 * files. One helper returns the template names, and two turn the file at a given index into a
 * form, so display and lookup rely on the same directory listing order. The rest read a setting,
 * pick the jQuery UI script path and report beta status.
 */
using System.IO;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using Umbraco.Forms.Data;
using Umbraco.Forms.Core;
using umbraco.cms.businesslogic.web;

namespace Umbraco.Forms.UI
{
    public class Config
    {

        // Application
        public const string FormsAppAlias = "contour";

        // Paths
        public const string pluginRoot = "plugins/umbracoContour";
        public const string configFile = pluginRoot + "/umbracoContour.config";

        // Form
        public const string FormEditPage = pluginRoot + "/editForm.aspx";
        public const string FormTreeIcon = "icon_form.gif";
        public const string FormFolderTreeIcon = "icon_folder.gif";

        // DataSource
        public const string DataSourceEditPage = pluginRoot + "/editDataSource.aspx";

        // PrevalueSource
        public const string PrevalueSourceEditPage = pluginRoot + "/editPrevalueSource.aspx";

        // Icons
        public const string WorkflowTreeIcon = "icon_workflow.gif";
        public const string EntriesTreeIcon = "icon_entries.gif";
        public const string DataSourceTreeIcon = "icon_datasource.gif";
        public const string PrevalueSourceTreeIcon = "icon_prevaluesource.gif";
        public const string ImportFormActionIcon = "icon_importform.gif";
        public const string ExportFormActionIcon = "icon_exportform.gif";
        public const string ArchiveFormActionIcon = "icon_archive.png";
        public const string UnarchiveFormActionIcon = "icon_archive.png";

        // Editpages
        public const string FormEntriesEditPage = pluginRoot + "/editFormEntries.aspx";
        public const string FormWorkflowsEditPage = pluginRoot + "/editFormWorkflows.aspx";
        public const string FormsSecurityEditPage = pluginRoot + "/editFormsSecurity.aspx";

        // Webservices
        public const string DesignerWebservicePath = pluginRoot + "/Designer.asmx";
        public const string WorkflowWebservicePath = pluginRoot + "/Workflows.asmx";
        public const string FormWebservicePath = pluginRoot + "/Forms.asmx";

        // Menu
        public const string MenuIconPage = "/plugins/umbracoContour/images/icon_page.gif";
        public const string MenuIconFieldset = "/plugins/umbracoContour/images/icon_fieldset.gif";
        public const string MenuIconField = "/plugins/umbracoContour/images/icon_field.gif";
        public const string MenuIconExport = "/plugins/umbracoContour/images/icon_export.gif";
        public const string MenuIconPreview = "/plugins/umbracoContour/images/icon_preview.gif";
        public const string MenuIconWorkflow = "/plugins/umbracoContour/images/icon_workflow.gif";
        public const string MenuIconBug = "/plugins/umbracoContour/images/icon_bug.gif";
        public const string MenuIconSettings = "/plugins/umbracoContour/images/icon_settings.png";

        // Templates
        public const string DefaultBitFieldType = "D5C0C390-AE9A-11DE-A69E-666455D89593";
        public const string DefaultDateTimeFieldType = "F8B4C3B8-AF28-11DE-9DD8-EF5956D89593";
        public const string DefaultIntegerFieldType = "3F92E01B-29E2-4a30-BF33-9DF5580ED52C";
        public const string DefaultLongStringFieldType = "023F09AC-1445-4bcb-B8FA-AB49F33BD046";
        public const string DefaultStringFieldType = "3F92E01B-29E2-4a30-BF33-9DF5580ED52C";

        // Templates
        public const string TemplatesDirectory = pluginRoot + "/templates/";

        // Support
        public const string BugSubmissionURL = "http://umbraco.org/contour-bug-submission";

        // Get list of form templates
        public static List<string> GetTemplates()
        {
            List<string> lists = new List<string>();
            // Mapped through the current HTTP context, so this only works during a request. A
            // missing folder gives an empty list rather than an error.
            DirectoryInfo dir = new DirectoryInfo(HttpContext.Current.Server.MapPath(umbraco.GlobalSettings.Path + "/" + TemplatesDirectory));
            if (dir.Exists)
            {
                FileInfo[] fileInfos = dir.GetFiles("*.ucf");
                foreach (FileInfo template in fileInfos)
                {
                    // Strips the four-character ".ucf" extension, so "contact.ucf" becomes
                    // "contact". A name's position in this list matches the index the loaders
                    // below expect.
                    lists.Add(template.Name.Substring(0, template.Name.Length - 4));
                }
            }
            return lists;
        }


        public static Form GetFormTemplate(int index)
        {
            // Lists the folder again with the same pattern. The index must fall inside that
            // listing or the array access throws, and a missing folder throws here instead of
            // yielding nothing.
            FileInfo[] templates = new DirectoryInfo(HttpContext.Current.Server.MapPath(umbraco.GlobalSettings.Path + "/" + TemplatesDirectory)).GetFiles("*.ucf");
            XmlDocument doc = new XmlDocument();
            doc.Load(templates[index].FullName);
            // The imported form is returned without being stored.
            return Umbraco.Forms.Data.ImportExportHelper.ImportFormFromXml(doc, false, "");
        }

        public static Form GetFormTemplateAndInsert(int index, string name)
        {
            FileInfo[] templates = new DirectoryInfo(HttpContext.Current.Server.MapPath(umbraco.GlobalSettings.Path + "/" + TemplatesDirectory)).GetFiles("*.ucf");
            XmlDocument doc = new XmlDocument();
            doc.Load(templates[index].FullName);
            // Imported with the flag set to true, unlike GetFormTemplate, and then given the
            // caller's name and stored.
            Form form = Umbraco.Forms.Data.ImportExportHelper.ImportFormFromXml(doc, true, "");
            form.Name = name; // the form takes the name given
            // Saved through UpdateForm, and callers get the form that storage returns. The using
            // block disposes the storage even if the update throws.
            using (var storage = new Umbraco.Forms.Data.Storage.FormStorage())
                return storage.UpdateForm(form);
        }

        /// <summary>
        /// Passes straight through to the core Configuration settings lookup.
        /// </summary>
        public static string GetSetting(string key)
        {
            return Configuration.GetSetting(key);
        }

        /// <summary>
        /// Hard-coded to false, so the dashboard's bug report pane stays hidden.
        /// </summary>
        public static bool IsInBeta()
        {
            return false;
        }

        public static string JqueryUI
        {
            // Checks for the file at the umbraco_client root on each read. The returned name is
            // relative to that folder, and falls back to its ui subfolder when the file is absent.
            get {
                if (File.Exists(HttpContext.Current.Server.MapPath("~/umbraco_client/jqueryui.js")))
                    return "jqueryui.js";
                else
                    return "ui/jqueryui.js";
            }
        }
    }
}
