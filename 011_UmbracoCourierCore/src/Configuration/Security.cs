using System.Linq;

namespace Umbraco.Courier.Core.Configuration
{
    public class Security
    {
        /// <summary>
        /// Gets a value indicating whether we should allow all IPs.
        /// </summary>
        /// <value><c>true</c> if [allow all I ps]; otherwise, <c>false</c>.</value>
        public static bool AllowAllIPs
        {
            get
            {
                // All IPs are allowed only if the deny list is empty and the allow list holds an
                // exact "*" entry. Any deny entry turns this off.
                return
                    Settings.DeniedIPs.Count == 0 &&
                    Settings.AllowedIPs.Contains("*");
            }
        }

        /// <summary>
        /// Gets a value indicating whether we should allow all users.
        /// </summary>
        /// <value><c>true</c> if [allow all users]; otherwise, <c>false</c>.</value>
        public static bool AllowAllUsers
        {
            get
            {
                // The same rule as for IPs applies to users.
                return
                    Settings.DeniedUsers.Count == 0 &&
                    Settings.AllowedUsers.Contains("*");
            }
        }
    }
}
