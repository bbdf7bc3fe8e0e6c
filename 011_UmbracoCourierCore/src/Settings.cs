using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbraco.Core.Configuration;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;
using System.Xml;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Enums;
using System.Configuration;
using System.Globalization;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// All values are static and loaded once by the static constructor. If any parse there throws,
    /// every later access to Settings fails with a TypeInitializationException.
    /// </summary>
    public class Settings
    {
        internal const string standardConfigurationFilePath = "~/config/courier.config";
        public static string rootPath;
        public static string umbracoPath;
        public static string umbracoConfigFile;
        public static string cacheFolderPath;
        public static string webservicesPath;
        public static string treeWebservicesPath;
        public static string logsPath;
        public static string dbConn;
        public static int BatchSize;
        public static bool DebugMode;
        public static bool MapGraph;
        public static bool EnableExtractionTracking;
        public static bool IgnoreMissingPersistance;
        public static bool InstantCompareEnabled;
        public static bool LiveEditEnabled;
        public static string AuthApiKey;
        public static string AuthMethod;
        public static List<string> AllowedIPs;
        public static List<string> DeniedIPs;
        public static List<string> AllowedUsers;
        public static List<string> DeniedUsers;
        public static int TimeOut;
        public static readonly Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// Gets the courier file extension.
        /// </summary>
        /// <value>The file ext.</value>
        public static string fileExt;
        public static string standardDatabasePersistenceProvider;

        /// <summary>
        /// Determines if the plugins use a singleton
        /// </summary>
        /// <remarks>
        /// This configuration was old and used to configure plugin providers but it was WAY too messy and will now just always return true
        /// </remarks>
        [Obsolete("All providers will be transient providers, this will always return true")]
        public static bool useSingletonProviders;
        public static List<String> ResourceFilters;
        public static List<String> CompilableResourceFilters;

        /// <summary>
        /// Indicates whether caching providers will be loaded. This is really nasty and shouldn't be used or enabled, we'll leave
        /// the code that uses it though in case we end up wanting to use the cache somehow.
        /// </summary>
        /// <remarks>
        /// In initial testing, if this is true it causes the MaptypeMapping/Mapfunctionality stuff to go haywire with errors about not being able
        /// to add elements to a collection blah blah blah and in subsequent executions it just continues to go haywire. NOt sure why this would be set to true I guess
        /// if the caching is just hard coded into the provider... but in any case it appears to cause problems.
        /// 
        /// Pretty sure this is never set to true - and if it is I'm pretty sure it causes problems, we should totally disable this everywhere
        /// </remarks>
        [Obsolete("Pretty sure this is never set to true - and if it is I'm pretty sure it causes problems, we should totally disable this everywhere")]
        public static bool EnableCaching;

        /// <summary>
        /// Returns the cache provider xml node
        /// </summary>
        public static XmlNode CacheProviderSettings;

        /// <summary>
        /// Folders
        /// </summary>
        public static string RevisionFolderName;
        public static string SettingsFolderName;
        public static string VirtualResourcesFolderName;
        public static string ResourcesFolderName;

        /// <summary>
        /// Paths
        /// </summary>
        public static string revisionsPath = "";
        public static string localRevisionPath = "";
        public static string masterpagesPath = "";

        public static string revisionStorageType = "";
        public static bool enableUpdateContextMenu = false;

        /// <summary>
        /// Whether to propogate logs
        /// </summary>
        [Obsolete("This has no effect, logging is done with log4net with an internal configuration that can be overridden with a file in ~/Config/courier.log4net.config")]
        public static bool enableLogging = false;

        /// <summary>
        /// Indicates whether to use shortened container file names
        /// </summary>
        [Obsolete("This has no effect")]
        public static bool useShortCourieFileNames = false;

        /// <summary>
        /// Indicates whether to strip resources from courier files
        /// </summary>
        public static bool stripResourcesFromCourierFiles = false;

        /// <summary>
        /// Indicates whether to disable Base64 encoding. This breaks a lot of thing so should never be set to True
        /// </summary>
        [Obsolete("This should not be used or checked or set, this shouldn't affect this application")]
        public static bool disableBase64Encoding = false;

        /// <summary>
        /// Indicates whether to zip courier files. This breaks a lot of thing so should never be set to True
        /// </summary>
        [Obsolete("This should not be used or checked or set, this shouldn't affect this application")]
        public static bool disableZip = false;

        /// <summary>
        /// Indicates whether external resources are to be ignored.
        /// </summary>
        public static bool ignoreExternalResources = true;

        /// <summary>
        /// Indicates whether unpublished versions are being ignored during extraction. This should really never be used b/c it's very confusing.
        /// </summary>
        [Obsolete("This is not used and will be removed in future versions")]
        public static bool ignoreUnpublishedVersions = false;

        /// <summary>
        /// Sets whether to create multiple .Diversified files as needed.
        /// </summary>
        public static bool diversifyBitStreamLimit = false;

        /// <summary>
        /// Field initializers run before the static constructor body, which replaces these values
        /// with the configured ones.
        /// </summary>
        public static OverwriteMode OverwriteItems = OverwriteMode.Compare;
        public static OverwriteMode OverwriteDependencies = OverwriteMode.Compare;
        public static OverwriteMode OverwriteResources = OverwriteMode.Compare;

        public static bool DisableDataIntegrityCheck = false;

        private static string _renderMode = null;
        /// <summary>
        /// The value is read lazily from the Umbraco config file and then cached.
        /// </summary>
        public static string RenderMode
        {
            get
            {
                try
                {
                    //DonT use IOHelper since this does not implement the Context, we'll use straight XML here to read in the umbracoconfig
                    if (_renderMode != null)
                    {
                        return _renderMode;
                    }

                    //read in the umbraco config without using IOHelper
                    var umbConfigXml = Xml.OpenAsXmlDocument(Context.Current.MapPath(Settings.umbracoConfigFile));
                    var node = umbConfigXml.SelectSingleNode("//templates/defaultRenderingEngine");
                    if (node == null)
                    {
                        // Without a defaultRenderingEngine node, the site is treated as WebForms.
                        _renderMode = "WebForms";
                    }
                    else
                    {
                        _renderMode = Xml.GetNodeValue(node);
                    }
                    return _renderMode;
                }
                catch (Exception)
                {
                    // A failure returns WebForms without caching it, so the next read tries the
                    // file again.
                    return "WebForms";
                }
            }
            set
            {
                // Assigning null makes the next read load the value from the config file again.
                _renderMode = value;
            }
        }

        /// <summary>
        /// Order matters here: rootPath and umbracoPath feed the defaults of later paths, and
        /// revisionsPath feeds localRevisionPath.
        /// </summary>
        static Settings()
        {
            // Default paths

            rootPath = Context.Current.Settings.GetCoreConfiguration("paths/root", "~/app_data/courier");
            umbracoPath = Context.Current.Settings.GetCoreConfiguration("paths/umbraco", "~/umbraco");
            umbracoConfigFile = Context.Current.Settings.GetCoreConfiguration("paths/umbracoConfigFile", "~/config/umbracoSettings.config");

            // Container caching paths
            cacheFolderPath = Context.Current.Settings.GetCoreConfiguration("paths/cache", "~/app_data/courier/cache");

            webservicesPath = Context.Current.Settings.GetCoreConfiguration("webservicesPath", "/umbraco/plugins/courier/webservices/repository.asmx");
            // With defaults this gives "~/umbraco/plugins/courier/webservices/treedata.ashx".
            treeWebservicesPath = Context.Current.Settings.GetCoreConfiguration("paths/treewebservicesPath", umbracoPath + "/plugins/courier/webservices/treedata.ashx");
            // With defaults this gives "~/app_data/courier/logs".
            logsPath = Context.Current.Settings.GetCoreConfiguration("paths/logs", rootPath + "/logs");
            // The fallback comes from the UmbracoDBDSN app setting, which is null if that key is
            // absent.
            dbConn = Context.Current.Settings.GetCoreConfiguration("databaseConnectionString", ConfigurationManager.AppSettings["UmbracoDBDSN"]);
            // Passing a null default selects the string overload. Any null result from ParseInt
            // falls back to 100.
            BatchSize = Context.Current.Settings.GetCoreConfiguration("batchSize", null).ParseInt(NumberStyles.Any) ?? 100;
            DebugMode = Context.Current.Settings.GetCoreConfiguration("debugMode", null).ParseBool() ?? false;
            MapGraph = Context.Current.Settings.GetCoreConfiguration("mapGraph", null).ParseBool() ?? false;

            // This should almost always be enabled for data integrity reasons
            EnableExtractionTracking = Context.Current.Settings.GetCoreConfiguration("enableExtractionTracking", null).ParseBool() ?? true;
            IgnoreMissingPersistance = Context.Current.Settings.GetCoreConfiguration("ignoreMissingPersistance", null).ParseBool() ?? false;
            InstantCompareEnabled = Context.Current.Settings.GetCoreConfiguration("instantCompare", null).ParseBool() ?? true;
            // Unlike ParseBool with a fallback, bool.Parse throws on anything other than true or
            // false, and that breaks type initialization.
            LiveEditEnabled = bool.Parse(Context.Current.Settings.GetCoreConfiguration("liveEditEnabled", "true"));
            AuthApiKey = Context.Current.Settings.GetConfigurationNodeValue("/configuration/security/auth/apikey", String.Empty);
            AuthMethod = Context.Current.Settings.GetConfigurationNodeValue("/configuration/security/auth/method", "credentials");

            AllowedIPs = Context.Current.Settings.GetConfigurationCollection("/configuration/security/filters/ipfilter/allow");
            DeniedIPs = Context.Current.Settings.GetConfigurationCollection("/configuration/security/filters/ipfilter/deny");
            AllowedUsers = Context.Current.Settings.GetConfigurationCollection("/configuration/security/filters/userfilter/allow");
            DeniedUsers = Context.Current.Settings.GetConfigurationCollection("/configuration/security/filters/userfilter/deny");

            // The default is -1 both as the config default and as the fallback when parsing yields
            // null.
            TimeOut = Context.Current.Settings.GetCoreConfiguration("timeout", "-1").ParseInt(NumberStyles.Any) ?? -1;

            fileExt = Context.Current.Settings.GetCoreConfiguration("fileExtension", "courier");
            // Providers parses this value as a Guid, so a configured value must keep Guid format.
            standardDatabasePersistenceProvider = Context.Current.Settings.GetCoreConfiguration("standardDatabasePersistenceProvider", "e0474ca8-e73b-11df-9492-0800200c9a66");
            // This is forced to true whatever the config says.
            useSingletonProviders = true;

            // Get the resources
            // getting the resource filters from config
            ResourceFilters = Context.Current.Settings.GetConfigurationCollection("/configuration/resources/ignore/add");
            CompilableResourceFilters = Context.Current.Settings.GetConfigurationCollection("/configuration/resources/compilableResources/add");

            // Load the provider settings
            // Caching
            EnableCaching = Context.Current.Settings.GetCoreConfiguration("cache/enable", null).ParseBool() ?? false;
            CacheProviderSettings = Context.Current.Settings.GetConfigurationNode("/configuration/cache/locations");

            // Folders
            RevisionFolderName = "revision";
            SettingsFolderName = "settings";
            VirtualResourcesFolderName = "virtualresources";
            ResourcesFolderName = "resources";

            // Do some magic dynamic path generation
            revisionsPath = Context.Current.Settings.GetCoreConfiguration("paths/revisions", rootPath + "/revisions").Trim();
            localRevisionPath = Context.Current.Settings.GetCoreConfiguration("paths/localRevision", revisionsPath + "/__local").Trim();
            masterpagesPath = Context.Current.Settings.GetCoreConfiguration("paths/masterPages", "~/masterpages");

            // Revision settings
            revisionStorageType = Context.Current.Settings.GetCoreConfiguration("revisionStorage", "xml");
            enableUpdateContextMenu = bool.Parse(Context.Current.Settings.GetCoreConfiguration("contextMenuEnableUpdate", "false"));

            // Logging operations
            enableLogging = bool.Parse(Context.Current.Settings.GetCoreConfiguration("enableLogging", "true"));

            // Serialization settings
            useShortCourieFileNames = bool.Parse(Context.Current.Settings.GetCoreConfiguration("enableShortFileNames", "false"));
            stripResourcesFromCourierFiles = bool.Parse(Context.Current.Settings.GetCoreConfiguration("stripResourcesFromCourierFiles", "false"));
            disableBase64Encoding = bool.Parse(Context.Current.Settings.GetCoreConfiguration("disableBase64Encoding", "false"));
            disableZip = bool.Parse(Context.Current.Settings.GetCoreConfiguration("disableZip", "false"));

            // Resources
            ignoreExternalResources = bool.Parse(Context.Current.Settings.GetCoreConfiguration("ignoreExternalResources", "true"));

            // Data
            ignoreUnpublishedVersions = bool.Parse(Context.Current.Settings.GetCoreConfiguration("ignoreUnpublishedVersions", "false"));

            // Setup bit-stream options
            diversifyBitStreamLimit = false;

            //Overwrite options
            Settings.OverwriteItems = (OverwriteMode)Enum.Parse(typeof(OverwriteMode), Context.Current.Settings.GetCoreConfiguration("overwrite/items", "Compare"));
            Settings.OverwriteDependencies = (OverwriteMode)Enum.Parse(typeof(OverwriteMode), Context.Current.Settings.GetCoreConfiguration("overwrite/dependencies", "Compare"));
            Settings.OverwriteResources = (OverwriteMode)Enum.Parse(typeof(OverwriteMode), Context.Current.Settings.GetCoreConfiguration("overwrite/resources", "Compare"));

            DisableDataIntegrityCheck = bool.Parse(Context.Current.Settings.GetCoreConfiguration("disableDataIntegrityCheck", "false"));

            // The reset makes the first RenderMode read load the value from the Umbraco config.
            _renderMode = null;
        }
        /// <summary>
        /// Instances carry no state, because every member is static.
        /// </summary>
        public Settings() { }
    }
}
