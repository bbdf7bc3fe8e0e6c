/*
 * Puts the add-on into the host site one step at a time. A table is created from an SQL script
 * embedded in the assembly. A dashboard section and a create-dialog node type are appended to the
 * host's XML config files. English language keys are added, and the add-on's section is granted to
 * the current user. Each XML step loads the whole file, checks by XPath for its own entry, appends
 * a parsed fragment and saves, so running it twice leaves one entry. InstallDatabase has no such
 * check of its own; DatabaseTableExists is the check a caller can make first.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using umbraco.IO;
using Umbraco.Core;

namespace Umbraco.Courier.UI.Application
{
    /// <summary>
    /// Installs the add-on into the host: its table, dashboard, create dialog, language keys and
    /// section access. Every step leaves what is already there alone.
    /// </summary>
    public class InstallHelper
    {
        /// <summary>
        /// Manifest resource name is the default namespace, folder path and file name joined by
        /// dots; a moved or renamed script makes GetManifestResourceStream return null.
        /// </summary>
        private const string TableSql = "Umbraco.Courier.UI.Application.UCUserSettings.sql";

        public bool DatabaseTableExists()
        {
            try
            {
                // The count is discarded and only whether the query runs matters, so any
                // exception, a missing table or an unreachable database alike, reads as false.
                ApplicationContext.Current.DatabaseContext.Database.ExecuteScalar<int>("SELECT COUNT(*) FROM UCUserSettings");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void InstallDatabase()
        {
            using (var stream = typeof(InstallHelper).Assembly.GetManifestResourceStream(TableSql))
            using (var reader = new StreamReader(stream))
                ApplicationContext.Current.DatabaseContext.Database.Execute(reader.ReadToEnd());
        }

        public void AddDashboard()
        {
            var path = IOHelper.MapPath("~/config/dashboard.config");
            var doc = Load(path);
            // Counts as installed when any section lists the add-on's alias as an area, whatever
            // that section's own alias is.
            if (doc.SelectSingleNode("//section[areas/area = '" + UIConfiguration.CourierAppAlias + "']") != null)
                return;
            Append(doc.DocumentElement,
                "<section alias=\"CourierDashboard\"><areas><area>" + UIConfiguration.CourierAppAlias + "</area></areas>"
                + "<tab caption=\"Courier\"><control addPanel=\"true\">" + UIConfiguration.dashboard + "</control></tab></section>");
            doc.Save(path);
        }

        public void UpdatUIxml()
        {
            var path = IOHelper.MapPath(SystemDirectories.Umbraco + "/config/create/ui.xml");
            var doc = Load(path);
            if (doc.SelectSingleNode("//nodeType[@alias = 'revisions']") != null)
                return;
            Append(doc.DocumentElement,
                "<nodeType alias=\"revisions\"><header>Revision</header><usercontrol>/create/simple.ascx</usercontrol>"
                + "<tasks><create assembly=\"Umbraco.Courier.UI\" type=\"Tasks.RevisionTasks\" />"
                + "<delete assembly=\"Umbraco.Courier.UI\" type=\"Tasks.RevisionTasks\" /></tasks></nodeType>");
            doc.Save(path);
        }

        public void UpdateLanguageKeys()
        {
            var path = IOHelper.MapPath(SystemDirectories.Umbraco + "/config/lang/en.xml");
            var doc = Load(path);
            // Each key is checked separately, so a file that already has some of them gains only
            // the missing ones, and all changes reach disk in the single Save below.
            AddKey(doc, "sections", "courier", "Courier");
            AddKey(doc, "actions", "courier", "Courier");
            AddKey(doc, "actions", "transferCourierRevision", "Transfer revision");
            AddKey(doc, "treeHeaders", "revisions", "Revisions");
            AddKey(doc, "treeHeaders", "repositories", "Locations");
            AddKey(doc, "treeHeaders", "taskmanager", "Task manager");
            AddKey(doc, "treeHeaders", "courierSecurity", "Security");
            doc.Save(path);
        }

        public void GiveCurrentUserAccess()
        {
            var user = umbraco.BusinessLogic.User.GetCurrent();
            // Checked first so the same application is not added to the user a second time.
            if (!user.Applications.Any(a => a.alias == UIConfiguration.CourierAppAlias))
                user.addApplication(UIConfiguration.CourierAppAlias);
        }

        private static XmlDocument Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        private static void Append(XmlNode parent, string xml)
        {
            var fragment = parent.OwnerDocument.CreateDocumentFragment();
            // Setting InnerXml parses the markup in the owner document's context, so the new nodes
            // belong to that document and can be appended; malformed markup throws before the tree
            // is changed.
            fragment.InnerXml = xml;
            parent.AppendChild(fragment);
        }

        private static void AddKey(XmlDocument doc, string area, string alias, string text)
        {
            var areaNode = doc.SelectSingleNode("/language/area[@alias = '" + area + "']");
            if (areaNode == null)
                Append(doc.DocumentElement, "<area alias=\"" + area + "\" />");
            // Looked up again after a possible append so areaNode is the element now in the
            // document, either the one that was there or the one just added.
            areaNode = doc.SelectSingleNode("/language/area[@alias = '" + area + "']");
            if (areaNode.SelectSingleNode("key[@alias = '" + alias + "']") == null)
                Append(areaNode, "<key alias=\"" + alias + "\">" + text + "</key>");
        }
    }
}
