using System;
using System.ComponentModel;
using umbraco.IO;

namespace Umbraco.Courier.UI
{
    /// <summary>
    /// Configuration elements for the UI
    /// </summary>
    public class UIConfiguration
    {
        /// <summary>
        /// Alias to the courier section and tree
        /// </summary>
        public const string CourierAppAlias = "courier";
        #region UI Configuration

        /// <summary>
        /// Opens a new popup window to the bug submission
        /// </summary>
        public static string BugSubmissionURL = "http://support.example/courier2-bug-submission";


        /// <summary>
        /// Configuration file
        /// </summary>
        public static string configFile = Core.Context.Current.Settings.PrimarySettingsFile;

        /// <summary>
        /// Whether debug mode is enabled
        /// </summary>
        public static bool DebugMode
        {
            // Read from Core.Settings on every access, so it follows settings changes. The static
            // fields below are set only once, in declaration order, when the class is first used.
            // An exception there, for example from configFile reading Core.Context.Current, makes
            // the whole class unusable for the rest of the application's life.
            get { return Core.Settings.DebugMode; }
        }

        /// <summary>
        /// Root of the Courier directory in /umbraco/plugins/courier
        /// </summary>
        public static string pluginRoot = IOHelper.ResolveUrl(umbraco.IO.SystemDirectories.Umbraco + "/plugins/courier");

        /// <summary>
        /// Root of the pages which live in /umbraco/plugins/courier/pages
        /// </summary>
        internal static string pages = pluginRoot + "/pages";
        /// <summary>
        /// Root of the usercontrols which live /umbraco/plugins/courier/usercontrols
        /// </summary>
        internal static string usercontrols = pluginRoot + "/usercontrols";
        /// <summary>
        /// Root of the dialogs which live in /umbraco/plugins/courier/dialogs
        /// </summary>
        internal static string dialogs = pluginRoot + "/dialogs";
        /// <summary>
        /// Root of the images which live in /umbraco/plugins/courier/images
        /// </summary>
        internal static string images = pluginRoot + "/images";

        /// <summary>
        /// Static initialisers run top to bottom, so pluginRoot must stay declared above pages,
        /// dialogs, images and this field. Otherwise they would see null and become bare "/pages"
        /// style paths. Reassigning pluginRoot later never updates any path derived from it.
        /// </summary>
        internal static string dashboard = pluginRoot + "/dashboard";
        /// <summary>
        /// Path to the revision view page
        /// </summary>
        public static string RevisionsViewPage = pages + "/viewRevisions.aspx";
        /// <summary>
        /// Path to the repository views page
        /// </summary>
        public static string RepositoriesViewPage = pages +"/viewRepositories.aspx";
        /// <summary>
        /// Path to the remote revision view page
        /// </summary>
        public static string RemoteRevisionEditPage = pages +"/editRemoteRevision.aspx";
        /// <summary>
        /// Path to the repository edit page 
        /// </summary>
        public static string RepositoryEditPage = pages +"/editRepository.aspx";
        /// <summary>
        /// Path to the local revision edit page
        /// </summary>
        public static string RevisionEditPage = pages +"/editlocalrevision.aspx";
        /// <summary>
        /// Path to the revision details page
        /// </summary>
        public static string RevisionViewPage = pages +@"/viewRevisionDetails.aspx";
        /// <summary>
        /// Path to the courier security page
        /// </summary>
        public static string CourierSecurityPage = pages + @"/editCourierSecurity.aspx";
        /// <summary>
        /// Path to the page used when generating a revision
        /// </summary>
        public static string ExtractRevisionPage = pages +@"/extractRevision.aspx";
        /// <summary>
        /// Path to the license error page
        /// </summary>
        public static string LicenseErrorPage = pages + @"/LicenseError.aspx";

        /// <summary>
        /// Path to the task manager page
        /// </summary>
        public static string TaskManagerView = pages + @"/ViewTaskManager.aspx";

        /// <summary>
        /// Path to the simple revision page
        /// </summary>
        public static string SimpleRevisionsPage = pages + @"/simpleRevisionDeploy.aspx";
        
        /// <summary>
        /// Path to the simple revision locations page
        /// </summary>
        public static string SimpleLocationsPage = pages + @"/simplelocations.aspx";
        
        /// <summary>
        /// Path to the transfer dialog
        /// </summary>
        public static string TransferDialog = dialogs +"/TransferItem.aspx";
        /// <summary>
        /// Path to the update dialog
        /// </summary>
        public static string UpdateDialog = dialogs +@"/UpdateItem.aspx";
        /// <summary>
        /// Path to the extract dialog
        /// </summary>
        public static string ExtractDialog = dialogs +"/CommitItem.aspx";
        /// <summary>
        /// Path to the webservices installed with Courier
        /// </summary>
        public static string GeneralWebservice = pluginRoot + "/webservices/Courier.asmx";
        /// <summary>
        /// Path to the bug MenuBar Icon
        /// </summary>
        public static string BugMenuBarIcon = images + "/bug.gif";

        /// <summary>
        /// Path to the Repository Tree Icon
        /// </summary>
        public static string RepositoryTreeIcon = "icon-server-alt";

        /// <summary>
        /// Path to the RevisionExtract MenuBar Icon
        /// </summary>
        public static string RevisionExtractMenuBarIcon = "umb-deploy";
        /// <summary>
        /// Path to the RevisionExtractTree Icon
        /// </summary>
        public static string RevisionExtractTreeIcon = "umb-deploy";
        /// <summary>
        /// Path to the RevisionTree Icon
        /// </summary>
        public static string RevisionTreeIcon = "icon-box";
        /// <summary>
        /// Path to the RevisionExtractTree Context Menu Icon
        /// </summary>
        public static string RevisionExtractContextMenuIcon = "umb-deploy";
        /// <summary>
        /// Path to the SaveMenu Icon
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never),Obsolete("This is no longer used and points to an invalid image")]
        public static string SaveMenuBarIcon = umbraco.IO.SystemDirectories.Umbraco + "/images/editor/save.gif";
        /// <summary>
        /// Path to the TransferItem Context Menu Icon
        /// </summary>
        public static string TransferItemContextMenuIcon = "umb-deploy";
        /// <summary>
        /// Path to the RevisionTransfer Context Menu Icon
        /// </summary>
        public static string TransferRevisionContextMenuIcon = "umb-deploy";
        /// <summary>
        /// Path to the TransferRevision MenuBarIcon
        /// </summary>
        public static string TransferRevisionMenuBarIcon = images + "umb-deploy";
        /// <summary>
        /// Path to the PackageRevision MenuBarIcon
        /// </summary>
        public static string PackageRevisionMenuBarIcon = images + "/package_all.gif";
        /// <summary>
        /// Path to the PackageSelection MenuBarIcon
        /// </summary>
        public static string PackageSelectionMenuBarIcon = images + "/package_selection.gif";
        /// <summary>
        /// Path to the Deploy RevisionPackage MenuBarIcon
        /// </summary>
        public static string DeployRevisionMenuBarIcon = "umb-deploy";


        #endregion
    }
}
