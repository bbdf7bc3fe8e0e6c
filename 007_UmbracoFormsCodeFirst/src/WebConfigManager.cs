using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Core.IO;

namespace Umbraco.Forms.CodeFirst
{
    /// <summary>
    /// Registers HTTP modules in the site's web.config.
    /// </summary>
    public static class WebConfigManager
    {
        /// <summary>
        /// Adds the module under system.web/httpModules and system.webServer/modules when it is not
        /// there yet. The file is written only when something was added (a write restarts the site).
        /// </summary>
        public static void AddHttpModule(string name, string type)
        {
            var path = new[] { "~/web.config", "~/Web.config", "~/Web.Config" }.Select(IOHelper.MapPath).FirstOrDefault(File.Exists);
            if (path == null)
                return;

            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);

            var added = AddModule(doc, "system.web", "httpModules", name, type);
            added |= AddModule(doc, "system.webServer", "modules", name, type);

            if (added)
                doc.Save(path);
        }

        private static bool AddModule(XmlDocument doc, string section, string collection, string name, string type)
        {
            var parent = Child(Child(doc.DocumentElement, section), collection);
            if (parent.SelectSingleNode("add[@name='" + name + "']") != null)
                return false;

            var add = doc.CreateElement("add");
            add.SetAttribute("name", name);
            add.SetAttribute("type", type);
            parent.AppendChild(add);
            return true;
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            return parent[name] ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }
    }
}
