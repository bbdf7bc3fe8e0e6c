/*
 * Contract for Forms configuration: file-system paths, the config file and its XML documents,
 * trial and debug flags, storage options and version information. AllowEditableFormSubmisisons is
 * its only writable property. Settings can be read by key and written through separate
 * add-or-update and save operations. Default form settings can be saved, and the forms settings
 * document can be read either directly or from a cache.
 */
using System;
using System.Xml;

namespace Umbraco.Forms.Core
{
    public interface IFacadeConfiguration
    {
        string Path { get; }
        string UploadTempPath { get; }
        string UploadPath { get; }
        string ConfigFile { get; }
        bool UseXmlCache { get; }
        bool DebugMode { get; }
        string VersionMarkerFileName { get; }
        string SavePlainTextPasswordsConfigKey { get; }
        bool IsTrial { get; }
        DateTime ExpireDate { get; }
        bool AllowEditableFormSubmisisons { get;  set; }
        bool SavePlainTextPasswords { get; }
        bool StoreUmbracoFormsInDb { get; }
        XmlDocument UmbracoFormsConfig { get; }
        XmlDocument UmbracoFormsConfigFromFile { get; }
        string Version { get; }
        string ConfigFilePath { get; }
        string GetVersion();
        string GetSetting(string key);
        void AddOrUpdateSetting(string key, string value);
        void SaveSetting(string key, string value);
        bool SaveDefaultFormSettings(FormSettings newSettings);
        XmlDocument GetFormsSettingFromCache();
        XmlDocument GetFormsSetting();
    }
}
