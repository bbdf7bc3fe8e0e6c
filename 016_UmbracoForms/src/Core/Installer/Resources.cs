/*
 * Supplies the installer's SQL and XML snippets and creates the forms tables at application start.
 * SqlCreate reads the schema script embedded in the assembly. FormsTablesStartup runs that script
 * statement by statement when a probe query on UFRecords fails, and SqlResouces returns the same
 * script under each engine name. The XML snippets are parsed into elements for dashboard,
 * create-node, JSON and language entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Umbraco.Forms.Core.Installer
{
    /// <summary>The installer's resources: the create script of the forms tables and the config snippets.</summary>
    public static class Resources
    {
        public static string SqlCreate()
        {
            // GetManifestResourceStream returns null when the name is not embedded, and the
            // StreamReader constructor then throws.
            using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("Umbraco.Forms.Core.Installer.SqlCreate.sql")))
                return reader.ReadToEnd();
        }

        /// <summary>Empty: the create script is current.</summary>
        public static string SqlUpgrade() { return string.Empty; }

        /// <summary>The FormPicker macro property type (rendered by the UI's FormPicker control).</summary>
        public static string SqlInsertFormPicker()
        {
            return "INSERT INTO cmsMacroPropertyType (macroPropertyTypeAlias, macroPropertyTypeRenderAssembly, macroPropertyTypeRenderType, macroPropertyTypeBaseType) " +
                   "VALUES ('FormPicker', 'Umbraco.Forms.UI', 'MacroRenderings.FormPicker', 'String')";
        }

        public static XmlNode Dashboard()
        {
            return Node("<section alias=\"contour\" id=\"contour\"><areas><area>contour</area></areas>" +
                        "<tab caption=\"Umbraco Forms\"><control>/umbraco/plugins/umbracoContour/FormsDashboard.ascx</control></tab></section>");
        }

        public static IEnumerable CreateNodes()
        {
            // Three create-node entries. Forms use their own create control, while data sources
            // and prevalue sources share the simple one; each entry points its create and delete
            // tasks at its own task type.
            return new List<XmlNode>
            {
                Node("<nodeType alias=\"forms\"><header>Form</header><usercontrol>/plugins/umbracoContour/createForm.ascx</usercontrol><tasks><create assembly=\"Umbraco.Forms.UI\" type=\"Tasks.FormTasks\" /><delete assembly=\"Umbraco.Forms.UI\" type=\"Tasks.FormTasks\" /></tasks></nodeType>"),
                Node("<nodeType alias=\"datasources\"><header>Data source</header><usercontrol>/create/simple.ascx</usercontrol><tasks><create assembly=\"Umbraco.Forms.UI\" type=\"Tasks.DataSourceTasks\" /><delete assembly=\"Umbraco.Forms.UI\" type=\"Tasks.DataSourceTasks\" /></tasks></nodeType>"),
                Node("<nodeType alias=\"prevaluesources\"><header>Prevalue source</header><usercontrol>/create/simple.ascx</usercontrol><tasks><create assembly=\"Umbraco.Forms.UI\" type=\"Tasks.PrevalueSourceTasks\" /><delete assembly=\"Umbraco.Forms.UI\" type=\"Tasks.PrevalueSourceTasks\" /></tasks></nodeType>")
            };
        }

        public static XmlNode JsonSerialization() { return Node("<jsonSerialization maxJsonLength=\"500000\" />"); }

        /// <summary>
        /// No runtime entries; the list is empty.
        /// </summary>
        public static IEnumerable Runtime() { return new List<XmlNode>(); }

        public static IEnumerable LanguageFileActionKeys()
        {
            return new List<XmlNode>
            {
                Node("<key alias=\"archiveContourForm\">Archive</key>"),
                Node("<key alias=\"exportContourForm\">Export</key>"),
                Node("<key alias=\"importContourForm\">Import</key>"),
                Node("<key alias=\"unarchiveContourForm\">Unarchive</key>")
            };
        }

        private static XmlNode Node(string xml)
        {
            var xd = new XmlDocument();
            // Each snippet is parsed into its own XmlDocument, so callers must import the returned
            // node before adding it to another document. Malformed markup throws XmlException.
            xd.LoadXml(xml);
            return xd.DocumentElement;
        }
    }

    /// <summary>Creates the forms tables from the schema resource at start when they are missing (statements split on ';').</summary>
    public class FormsTablesStartup : Umbraco.Core.ApplicationEventHandler
    {
        protected override void ApplicationStarted(Umbraco.Core.UmbracoApplicationBase umbracoApplication, Umbraco.Core.ApplicationContext applicationContext)
        {
            var db = applicationContext.DatabaseContext.Database;
            try
            {
                // A successful count means the tables exist, so nothing else runs.
                db.ExecuteScalar<int>("SELECT COUNT(*) FROM UFRecords");
                return;
            }
            catch (System.Data.Common.DbException) { }
            // The script is split on every ';', so it must use that character only between
            // statements. Blank pieces, such as the one after the final ';', are skipped.
            foreach (var statement in Resources.SqlCreate().Split(';'))
                if (!string.IsNullOrWhiteSpace(statement)) db.Execute(statement);
        }
    }
}

namespace Umbraco.Forms.Core.App_Data
{
    /// <summary>The create script (the one script serves every engine name).</summary>
    public static class SqlResouces
    {
        public static string Create { get { return Installer.Resources.SqlCreate(); } }
        public static string CreateSQLCE { get { return Installer.Resources.SqlCreate(); } }
        public static string CreateMySQL { get { return Installer.Resources.SqlCreate(); } }
    }
}
