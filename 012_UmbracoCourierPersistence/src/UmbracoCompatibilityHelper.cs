using System;

namespace Umbraco.Courier.Persistence
{
    /// <summary>
    /// Provides version-related methods and properties.
    /// </summary>
    internal class UmbracoCompatibilityHelper
    {
        /// <summary>
        /// The version of Umbraco 7.8.0
        /// </summary>
        public static Version VersionSevenEightZero = Version.Parse("7.8.0");

        /// <summary>
        /// The version of Umbraco 7.6.0
        /// </summary>
        public static Version VersionSevenSixZero = Version.Parse("7.6.0");

        /// <summary>
        /// The version of Umbraco 7.5.5
        /// </summary>
        public static Version VersionSevenFiveFive = Version.Parse("7.5.5");

        /// <summary>
        /// The version of Umbraco 7.5.0
        /// </summary>
        public static Version VersionSevenFiveZero = Version.Parse("7.5.0");

        /// <summary>
        /// The version of Umbraco 7.4.0
        /// </summary>
        public static Version VersionSevenFourZero = Version.Parse("7.4.0");

        /// <summary>
        /// The version of Umbraco 7.4.4
        /// </summary>
        public static Version VersionSevenFourFour = Version.Parse("7.4.4");

        /// <summary>
        /// The version of Umbraco 7.3.0
        /// </summary>
        public static Version VersionSevenThreeZero = Version.Parse("7.3.0");

        /// <summary>
        /// The version of Umbraco 7.3.5
        /// </summary>
        public static Version VersionSevenThreeFive = Version.Parse("7.3.5");

        /// <summary>
        /// The version of Umbraco 7.2.0
        /// </summary>
        public static Version VersionSevenTwoZero = Version.Parse("7.2.0");

        /// <summary>
        /// The minimum version of Umbraco that supports Live Edit
        /// </summary>
        public static Version MinimumLiveEditVersion = Version.Parse("7.3.0");

        private static Version _umbVersion = Umbraco.Core.Configuration.UmbracoVersion.Current;

        /// <summary>
        /// Indicates the current/default Umbraco version. Use the version fields to compare against other versions.
        /// </summary>
        public static Version CurrentUmbracoVersion
        {
            // The bounds are half-open: "< X" flags and ">= X" flags with the same X never both
            // hold. For example, on 7.3.4, UsesAccessRulesInDatabase is true,
            // UsesIsolatedRepositoryCache is false and StylesheetsInDatabase is false. On 7.4.3,
            // UsesV74DocumentTypes is true but MemberTypePropertyTypesHaveUniqueIds is false until
            // 7.4.4.
            get { return _umbVersion; }
            // Has no locking and is not reset. A value set here stays in effect for every later
            // caller in the AppDomain.
            internal set { _umbVersion = value; }
        }

        /// <summary>
        /// Indicates that this umbraco version has RelationTypeCacheRefreshers
        /// </summary>
        public static bool HasRelationTypeCacheRefresher => CurrentUmbracoVersion >= VersionSevenFiveFive;

        /// <summary>
        /// Indicates that this umbraco version has Entity UDI support
        /// </summary>
        public static bool HasUdiSupport => CurrentUmbracoVersion >= VersionSevenSixZero;

        /// <summary>
        /// Indicates that this umbraco version has Unique Ids
        /// </summary>
        public static bool MacrosHaveUniqueIds => CurrentUmbracoVersion >= VersionSevenSixZero;

        /// <summary>
        /// Indicates that this umbraco version has Unique Ids
        /// </summary>
        public static bool RelationTypesHaveUniqueIds => CurrentUmbracoVersion >= VersionSevenSixZero;

        /// <summary>
        /// Indicates that this umbraco version uses the new Logger parallel appender in the Umbraco database constructor
        /// </summary>
        public static bool UsesParallelForwardingAppenderLogger => CurrentUmbracoVersion >= VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version uses the NullDictionary support
        /// </summary>
        public static bool UsesNullDictionaryRoot => CurrentUmbracoVersion >= VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version stores stylesheets in the database
        /// </summary>
        public static bool StylesheetsInDatabase => CurrentUmbracoVersion < VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version uses the legacy template structure
        /// </summary>
        public static bool TemplatesUseMasterColumn => CurrentUmbracoVersion < VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version has Unique Ids
        /// </summary>
        public static bool PropertyTypesHaveUniqueIds => CurrentUmbracoVersion >= VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version includes HelpText by default
        /// </summary>
        public static bool PropertyTypesHaveHelpText => CurrentUmbracoVersion < VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version transfers content types by the aliases now, rather than the aliases and ids for inheritance
        /// </summary>
        public static bool TransferContentTypesByUniqueIds => CurrentUmbracoVersion >= VersionSevenFourZero;

        /// <summary>
        /// Indicates that this umbraco version supports custom list views for media and members
        /// </summary>
        public static bool HasCustomListViews => CurrentUmbracoVersion >= VersionSevenTwoZero;

        /// <summary>
        /// Indicates that this umbraco version still uses three different IRepositoryCacheProviders
        /// </summary>
        public static bool UsesLegacyRepositoryCacheProviders => CurrentUmbracoVersion < VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version uses isolated repository cache
        /// </summary>
        public static bool UsesIsolatedRepositoryCache => CurrentUmbracoVersion >= VersionSevenThreeFive;


        /// <summary>
        /// Indicates that this umbraco version uses the new access rules structure in the database
        /// </summary>
        public static bool UsesAccessRulesInDatabase => CurrentUmbracoVersion >= VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version separates the grid config data from the dtgeConfig
        /// </summary>
        public static bool GridConfigSeparatedFromValue => CurrentUmbracoVersion >= VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version uses the legacy cache for languages and domains
        /// </summary>
        public static bool LanguageAndDomainsUseLegacyCache => CurrentUmbracoVersion < VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version uses the new document type structure
        /// </summary>
        public static bool UsesV74DocumentTypes => CurrentUmbracoVersion >= VersionSevenFourZero;

        /// <summary>
        /// Indicates that this umbraco version uses the legacy property type group structure 
        /// </summary>
        public static bool PropertyTypeGroupsHaveParentGroup => CurrentUmbracoVersion < VersionSevenFourZero;

        /// <summary>
        ///  Indicates that this umbraco version supports unique Ids for property type groups
        /// </summary>
        public static bool PropertyTypeGroupsHaveUniqueIds => CurrentUmbracoVersion >= VersionSevenFourZero;

        /// <summary>
        /// Indicates that this umbraco version uses decimals with greater precision (38,6).
        /// </summary>
        public static bool DecimalDatatypeInDatabase => CurrentUmbracoVersion >= VersionSevenFourZero;

        /// <summary>
        /// Indicates that the current umbraco version supports Live Edit
        /// </summary>
        public static bool CanUseLiveEdit => CurrentUmbracoVersion >= MinimumLiveEditVersion;

        /// <summary>
        /// Indicates that this umbraco version includes alias and ID properties for member type properties
        /// </summary>
        public static bool MemberTypePropertyTypesHaveUniqueIds => CurrentUmbracoVersion >= VersionSevenFourFour;

        /// <summary>
        /// Indicates that this umbraco version includes alias and ID properties for member type property groups
        /// </summary>
        public static bool MemberTypePropertyGroupsHaveUniqueIds => CurrentUmbracoVersion >= VersionSevenFourFour;

        /// <summary>
        /// Indicates that this umbraco version includes a security stamp for users
        /// </summary>
        public static bool UserHasSecurityStamp => CurrentUmbracoVersion >= VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version includes the redirect url and default language bindings for Domains
        /// </summary>
        public static bool UsesRedirectUrls => CurrentUmbracoVersion >= VersionSevenFiveZero;

        /// <summary>
        /// Indicates that this umbraco version allows empty tabs to be added
        /// </summary>
        public static bool UmbracoAllowsEmptyTabs => CurrentUmbracoVersion < VersionSevenThreeZero;

        /// <summary>
        /// Indicates that this umbraco version includes an optimization CMS Media table for media types
        /// </summary>
        public static bool HasCmsMediaOptimizations => CurrentUmbracoVersion >= VersionSevenEightZero;
    }
}
