/*
 * Defines the setting names that are stored for each item provider. Callers combine them with a
 * provider Guid through CourierSecurity.BuildKey before reading them. Each property returns a
 * constant key string and carries a UserSetting attribute with a label, a description and flags.
 * Stored rows are matched on the returned string, so changing it would detach existing rows while
 * renaming the property would not.
 */
using System.Linq;
using System.Web;

namespace Umbraco.Courier.UI.Security
{
    public class UserProviderSettings
    {
        /// <summary>
        /// Marked as a negative setting and checked with ValidateNegativeSetting, so only a stored
        /// true hides the provider, and administrators are not denied by default.
        /// </summary>
        [UserSetting("Deny usage", description = "Deny user to use this provider (won't be visible)", negativeSetting = true, needsAccessToCourierSection = false)]
        public static string DenyUsage
        {
            get
            {
                return "DenyUsage";
                
            }
        }

        /// <summary>
        /// Unlike DenyUsage, this and the following context-menu settings leave negativeSetting
        /// false, which the attribute constructor sets by default.
        /// </summary>
        [UserSetting("Deploy through context menu", description = "Allow user to deploy from context menu")]
        public static string DeployThroughContextMenu
        {
            get
            {
                return  "DeployThroughContextMenu";
            }
        }
        
        [UserSetting("Update through context menu", description = "Allow user to pull updates from context menu")]
        public static string UpdateThroughContextMenu
        {
            get
            {
                return "UpdateThroughContextMenu";
            }
        }
        
        [UserSetting("Select child items", description = "From the context menu, is the user able to specify child elements to deploy")]
        public static string ContextMenuSelectChildren
        {
            get
            {
                return "ContextMenuSelectChildren";
            }
        }

        /// <summary>
        /// Controls whether the user may change how existing items are overwritten during a deploy
        /// started from the context menu.
        /// </summary>
        [UserSetting("Change override settings", description = "From the context menu, is the user able to change the way courier overwrites items")]
        public static string ContextMenuOverrideSettings
        {
            get
            {
                return "ContextMenuOverrideSettings";

            }
        }

        [UserSetting("Include additional files", description = "From the context menu, is the user able to add additional files to a deploy")]
        public static string ContextMenuAddFiles
        {
            get
            {
                return "ContextMenuAddFiles";

            }
        }

      

    }
}
