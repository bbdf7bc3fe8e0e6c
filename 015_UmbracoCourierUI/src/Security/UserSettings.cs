/*
 * Defines the global, not per-provider, Courier permission keys, together with the UserSetting
 * attribute that annotates every setting property. Each property returns a constant string that
 * serves as the Key column in the settings table. The attribute records the label, description and
 * flags for each key.
 */
using System;
using System.Linq;
using System.Web;

namespace Umbraco.Courier.UI.Security
{
    public class UserSettings
    {
        /// <summary>
        /// needsAccessToCourierSection is set to true for the revision and repository actions, and
        /// is left at its default of false for context-menu transfer and the replace defaults.
        /// </summary>
        [UserSetting("Fetch Revisions", description = "Allow user to fetch remote revisions to local repositories", needsAccessToCourierSection = true)]
        public static string FetchRevisions
        {
            get
            {
                return "FetchRevisions";
                
            }
        }

        [UserSetting("Manage Local Revision", description = "Allow user to create and delete local revisions", needsAccessToCourierSection = true)]
        public static string ManageLocalRevision
        {
            get
            {
                return  "ManageLocalRevision";
            }
        }
        [UserSetting("Manage Repositories", description = "Allow user to create and delete repositories", needsAccessToCourierSection = true)]
        public static string ManageRepositories
        {
            get
            {
                return "ManageRepositories";
            }
        }
        [UserSetting("Transfer Items", description = "Allow user to transfer items from the context menu")]
        public static string TransferItems
        {
            get { return "TransferItems"; }
        }

        /// <summary>
        /// The three DefaultReplace keys separate selected items, detected dependencies and
        /// associated files, so each one can have its own default.
        /// </summary>
        [UserSetting("Replace existing items by default", description = "'Items' is content selected by the user")]
        public static string DefaultReplaceItems
        {
            get { return "DefaultReplaceItems"; }
        }
        [UserSetting("Replace existing dependencies by default", description = "'Dependencies' is content detected as needed by Courier")]
        public static string DefaultReplaceDependencies
        {
            get { return "DefaultReplaceDependencies"; }
        }
        [UserSetting("Replace existing resources by default", description = "'Resources' is all the files associated with the content being deployed")]
        public static string DefaultReplaceFiles
        {
            get { return "DefaultReplaceFiles"; }
        }
        

        [UserSetting("Transfer Revisions", description = "Allow user to transfer local revisions to remote repositories", needsAccessToCourierSection = true)]
        public static string TransferRevisions
        {
            get
            {
                return "TransferRevisions";
            }
        }

        
    }

    /// <summary>
    /// Only properties can carry this attribute, at most once each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class UserSetting : Attribute
    {
        /// <summary>
        /// Only the name is positional. The description and flags are public fields set through
        /// named arguments, which override the false defaults assigned here.
        /// </summary>
        public UserSetting(string name)
        {
            this.name = name;
            needsAccessToCourierSection = false;
            negativeSetting = false;
        }

        public string name;
        public string description;
        public bool needsAccessToCourierSection;
        public bool negativeSetting;
    }
}
