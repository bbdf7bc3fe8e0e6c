/*
 * Runs the installer against the UI test site's files. It first checks that the shipped dashboard,
 * create-menu and language entries each appear exactly once after installing. It then replaces the
 * language file with an empty one and expects two runs of UpdateLanguageKeys to add the seven
 * Courier keys once, in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Umbraco.Courier.UI.Application;
using Xunit;

namespace Umbraco.Courier.UI.Tests
{
    [Collection("ui")]
    public class InstallTests
    {
        public InstallTests(UiSite site) { }

        /// <summary>
        /// Reads a file relative to the test output folder, where the site's config files sit.
        /// </summary>
        private static string File(string path) { return System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)); }

        [Fact]
        public void The_installer_finds_the_shipped_entries_and_adds_them_once_where_missing()
        {
            var installer = new InstallHelper();
            Assert.True(installer.DatabaseTableExists());
            var shippedLanguage = File("umbraco/config/lang/en.xml");

            installer.AddDashboard();
            installer.UpdatUIxml();
            installer.UpdateLanguageKeys();
            Assert.Single(XDocument.Parse(File("config/dashboard.config")).Descendants("area").Where(a => a.Value == "courier"));
            Assert.Single(XDocument.Parse(File("umbraco/config/create/ui.xml")).Descendants("nodeType").Where(n => (string)n.Attribute("alias") == "revisions"));
            Assert.Single(XDocument.Parse(File("umbraco/config/lang/en.xml")).Descendants("key").Where(k => (string)k.Attribute("alias") == "transferCourierRevision"));

            // without the language keys (a host's own file), the installer adds them
            System.IO.File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "umbraco/config/lang/en.xml"), "<language />");
            installer.UpdateLanguageKeys();
            // Run twice: the exact seven-key list below fails if the second run added duplicates.
            installer.UpdateLanguageKeys();
            // Each key is written as parent alias/key alias, for example actions/courier.
            var keys = XDocument.Parse(File("umbraco/config/lang/en.xml")).Descendants("key").Select(k => k.Parent.Attribute("alias").Value + "/" + k.Attribute("alias").Value);
            Assert.Equal(new[] { "sections/courier", "actions/courier", "actions/transferCourierRevision", "treeHeaders/revisions", "treeHeaders/repositories",
                "treeHeaders/taskmanager", "treeHeaders/courierSecurity" }, keys);
            // Restores the shipped language file for later tests in the ui collection.
            System.IO.File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "umbraco/config/lang/en.xml"), shippedLanguage);
        }
    }
}
