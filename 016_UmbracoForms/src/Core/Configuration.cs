/*
 * Holds the forms add-on's fixed paths and version, and reads and writes key/value settings in one
 * XML file under the plugin folder. Every read loads the file afresh, or an empty settings element
 * when the file is absent, so nothing is cached between calls. Writes go through
 * AddOrUpdateSetting, which loads, changes one element and saves inside a lock.
 * SaveDefaultFormSettings feeds each writable property of a FormSettings through it under a
 * prefixed key. Trial status comes from a licence validator built on each read.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Core.IO;

namespace Umbraco.Forms.Core
{
    /// <summary>The forms settings: &lt;settings&gt;&lt;setting key value/&gt;&lt;/settings&gt; in Path + "/UmbracoForms.config".</summary>
    public static class Configuration
    {
        /// <summary>
        /// Keeps default form settings apart from other keys: a property named Foo is stored under
        /// the key "FormSettings.Foo".
        /// </summary>
        internal const string FormSettingsPrefix = "FormSettings.";
        private static readonly object ConfigLock = new object();

        public static string Path { get { return "~/App_Plugins/UmbracoForms"; } }
        public static string ConfigFile { get { return "UmbracoForms.config"; } }
        public static string ConfigFilePath { get { return IOHelper.MapPath(Path + "/" + ConfigFile); } }
        public static string Version { get { return "6.0.0"; } }
        public static string GetVersion() { return Version; }
        public static bool UseXmlCache { get { return true; } }
        public static string macroAlias { get { return "umbracoContour.RazorRenderForm"; } }
        public static string UploadPath { get { return GetSetting("UploadStorageDirectory"); } }

        /// <summary>Trial unless the licence library finds a valid licence for the product (as 009 ContourBasePage checks it).</summary>
        public static bool IsTrial
        {
            get
            {
                return new Umbraco.Licensing.Validator("UmbracoForms",
                    "<EncryptedLicenseParameters>\r\n" +
                    "\t                                      <ProductName>UmbracoForms</ProductName>\r\n" +
                    "\t                                      <RSAKeyValue>\r\n" +
                    "\t                                        <Modulus>YOUR_RSA_MODULUS</Modulus>\r\n" +
                    "\t                                        <Exponent>AQAB</Exponent>\r\n" +
                    "\t                                      </RSAKeyValue>\r\n" +
                    "\t                                      <DesignSignature>YOUR_DESIGN_SIGNATURE</DesignSignature>\r\n" +
                    "\t                                      <RuntimeSignature>YOUR_RUNTIME_SIGNATURE</RuntimeSignature>\r\n" +
                    "\t                                      <KeyStrength>7</KeyStrength>\r\n" +
                    "\t                                    </EncryptedLicenseParameters>").IsTrial();
            }
        }

        /// <summary>The value of the key; string.Empty when absent.</summary>
        public static string GetSetting(string key)
        {
            // Single quotes are removed so the key cannot end the XPath string literal early; as a
            // result "it's" is looked up as key="its".
            var node = GetFormsSetting().SelectSingleNode("/settings/setting[@key = '" + key.Replace("'", "") + "']") as XmlElement;
            return node != null ? node.GetAttribute("value") : string.Empty;
        }

        public static XmlDocument GetFormsSetting()
        {
            var xd = new XmlDocument();
            lock (ConfigLock)
            {
                // The lock keeps this load from overlapping a save in AddOrUpdateSetting; each
                // call still returns its own new document.
                if (File.Exists(ConfigFilePath)) xd.Load(ConfigFilePath);
                else xd.LoadXml("<settings />");
            }
            return xd;
        }

        public static void SaveSetting(string key, string value) { AddOrUpdateSetting(key, value); }

        public static void AddOrUpdateSetting(string key, string value)
        {
            lock (ConfigLock)
            {
                // GetFormsSetting takes the same lock again, and Monitor locks are re-entrant, so
                // this nested lock on the same thread does not block.
                var xd = GetFormsSetting();
                var node = xd.SelectSingleNode("/settings/setting[@key = '" + key.Replace("'", "") + "']") as XmlElement;
                if (node == null)
                {
                    node = xd.CreateElement("setting");
                    node.SetAttribute("key", key);
                    xd.DocumentElement.AppendChild(node);
                }
                node.SetAttribute("value", value ?? "");
                // The plugin folder is created first because XmlDocument.Save fails when the
                // target directory does not exist.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ConfigFilePath));
                xd.Save(ConfigFilePath);
            }
        }

        /// <summary>Saves the settings as the defaults of new forms.</summary>
        public static bool SaveDefaultFormSettings(FormSettings newSettings)
        {
            // Each property is written with its own load and save, and Convert.ToString turns a
            // null value into an empty string.
            foreach (var prop in typeof(FormSettings).GetProperties().Where(p => p.CanWrite))
                AddOrUpdateSetting(FormSettingsPrefix + prop.Name, Convert.ToString(prop.GetValue(newSettings, null)));
            return true;
        }
    }
}
