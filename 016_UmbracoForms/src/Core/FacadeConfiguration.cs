/*
 * Exposes Umbraco Forms settings through the IFacadeConfiguration instance interface. Nearly every
 * member forwards to the matching static member of Configuration, so callers can get settings from
 * an injected object instead of the static type. The one piece of logic of its own is
 * GetFormsSetting. It builds the config file's physical path from Path and ConfigFile and parses
 * that file from disk on each call. Before rethrowing any read or parse failure, it logs the
 * failure through the injected logger.
 */
namespace Umbraco.Forms.Core {
    using System;
    using System.Xml;                        
    using Umbraco.Core.IO;                
    using Umbraco.Core.Logging;
    using Umbraco.Forms.Core.Models;

    internal class FacadeConfiguration : IFacadeConfiguration {
        private readonly ILogger _logger;

        public FacadeConfiguration(ILogger logger) {
            _logger = logger;
        }

        public string Path => Configuration.Path;

        public string UploadTempPath => Configuration.UploadTempPath;

        public string UploadPath => Configuration.UploadPath;

        public string ConfigFile => "UmbracoForms.config";

        public bool UseXmlCache => Configuration.UseXmlCache;

        public bool DebugMode => Configuration.DebugMode;
        
        public string VersionMarkerFileName => Configuration.VersionMarkerFileName;

        public string SavePlainTextPasswordsConfigKey => Configuration.SavePlainTextPasswordsConfigKey;

        public bool IsTrial => Configuration.IsTrial;

        public DateTime ExpireDate => Configuration.ExpireDate;

        /// <summary>
        /// The setter writes through to Configuration, so the change reaches every reader of that
        /// shared value, not just this instance.
        /// </summary>
        public bool AllowEditableFormSubmisisons {
            get => Configuration.AllowEditableFormSubmisisons;
            set => Configuration.AllowEditableFormSubmisisons = value;
        }

        public bool SavePlainTextPasswords => Configuration.SavePlainTextPasswords;

        public bool StoreUmbracoFormsInDb => Configuration.StoreUmbracoFormsInDb;

        public XmlDocument UmbracoFormsConfig => Configuration.UmbracoFormsConfig;

        public XmlDocument UmbracoFormsConfigFromFile => Configuration.UmbracoFormsConfigFromFile;

        public string Version => Configuration.Version;

        /// <summary>
        /// Joins the virtual Path and the file name with a slash, then maps the result to a
        /// physical disk path. For example, a Path of "~/data" gives "~/data/UmbracoForms.config".
        /// </summary>
        public string ConfigFilePath => IOHelper.MapPath(this.Path + "/" + this.ConfigFile);

        public void AddOrUpdateSetting(string key, string value) => Configuration.AddOrUpdateSetting(key, value);

        /// <summary>
        /// Unlike GetFormsSettingFromCache, this reads and parses the file again on every call.
        /// </summary>
        public XmlDocument GetFormsSetting() {
            return loadToXmlDocument();
        }

        public XmlDocument GetFormsSettingFromCache() => Configuration.GetFormsSettingFromCache();

        public string GetSetting(string key) => Configuration.GetSetting(key);

        public string GetVersion() => Configuration.GetVersion();

        public bool SaveDefaultFormSettings(FormSettings newSettings) => Configuration.SaveDefaultFormSettings(newSettings);

        public void SaveSetting(string key, string value) => Configuration.SaveSetting(key, value);

        #region Private Methods

        private XmlDocument loadToXmlDocument() {
            // Create the new document
            var doc = new XmlDocument();

            // Load in from the file path
            using (var configReader = new XmlTextReader(this.ConfigFilePath) { XmlResolver = null }) {
                // The reader's XmlResolver is null, so external resources such as a DTD are not
                // fetched. Parse errors are wrapped with the file name and logged, and any other
                // failure becomes a general read error. In both cases the original exception is
                // kept as the InnerException.
                try {
                    doc.Load(configReader);
                }
                catch (XmlException ex) {
                    var ex2 = new XmlException(string.Format("Your {0} file fails to pass as valid XML. Refer to the InnerException for more information", this.ConfigFile), ex);
                    this._logger.Error<Configuration>(ex, "Your {ConfigFile} file fails to pass as valid XML. Refer to the InnerException for more information", this.ConfigFile);
                    throw ex2;
                }
                catch (Exception ex) {
                    var ex2 = new Exception(string.Format("Error Reading {0} file", this.ConfigFile), ex);
                    this._logger.Error<Configuration>(ex, "Error Reading {ConfigFile} file", this.ConfigFile);
                    throw ex2;
                }

                return doc;
            }
        }

        #endregion
    }
}
