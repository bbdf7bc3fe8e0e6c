/*
 * Reads per-user Courier permissions from the settings table and turns them into yes or no
 * answers. Every public check ends in one private ValidateSetting, which loads the stored string
 * for a user and key. It falls back to a default when the user is missing, the value is missing,
 * or the value is not a boolean. Positive checks let administrators default to true. Negative
 * checks default everyone to false, so a restriction applies only where a row stores true.
 */
using System;
using Umbraco.Core;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;

namespace Umbraco.Courier.UI.Security
{
    public class CourierSecurity
    {
        /// <summary>
        /// Combines a provider Guid and a setting name into one storage key in the form
        /// guid_setting. The Guid uses its default hyphenated lowercase text.
        /// </summary>
        public static string BuildKey(Guid providerGuid, string settingKey)
        {
            return String.Format("{0}_{1}", providerGuid, settingKey);
        }


        [Obsolete("This method is no longer used and will be removed in future versions")]
        public static bool HasSettingsStored(object userid)
        {
            try
            {
                using (var storage = new UserSettingsStorage())
                {
                    var settings = storage.GetSettings(userid);
                    return settings.Count > 0;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                CourierLogHelper.Error<CourierSecurity>("The Courier database tables are not installed, repair Courier install via the Courier dashboard", ex);
                return false;
            }
        }

        /// <summary>
        /// userid is turned into text and parsed as an int. If the text is not an integer, user
        /// stays null and the result is false. A null userid fails at ToString.
        /// </summary>
        public static bool ValidateNegativeSetting(object userid, string key)
        {
            var user = (umbraco.BusinessLogic.User)null;
            var id = 0;

            if (Int32.TryParse(userid.ToString(), out id))
            {
                user = umbraco.BusinessLogic.User.GetUser(id);
            }

            return ValidateSetting(key, user, false, false);
        }

        /// <summary>
        /// Checks the user from UmbracoEnsuredPage.CurrentUser. Administrators with no stored row
        /// get false here, so a deny setting never applies to them by default.
        /// </summary>
        public static bool ValidateNegativeSetting(string key)
        {
            return ValidateSetting(key, umbraco.BasePages.UmbracoEnsuredPage.CurrentUser, false, false);
        }

        /// <summary>
        /// Administrators with no stored row get true here, while other users get false.
        /// </summary>
        public static bool ValidateSetting(string key)
        {
            return ValidateSetting(key, umbraco.BasePages.UmbracoEnsuredPage.CurrentUser, true, false);
        }

        public static bool ValidateSetting(object userid, string key)
        {
            var user = (umbraco.BusinessLogic.User)null;
            var id = 0;

            if (Int32.TryParse(userid.ToString(), out id))
            {
                user = umbraco.BusinessLogic.User.GetUser(id);
            }

            return ValidateSetting(key, user, true, false);
        }

        /// <summary>
        /// Example with key K and valueIfAdmin true: an admin with no row gets true, a non-admin
        /// with no row gets false, a row holding "True" gives true, and a row holding "abc" gives
        /// valueIfNull. Every caller here passes false as valueIfNull.
        /// </summary>
        private static bool ValidateSetting(string key, umbraco.BusinessLogic.User user, bool valueIfAdmin, bool valueIfNull)
        {            
            if(user == null)                
                return valueIfNull;

            using (var storage = new UserSettingsStorage())
            {
                var value = storage.GetSetting(user.Id, key);

                // GetSetting also returns null when rows exist but all of them hold blank values,
                // so blank rows count as unset.
                if (value == null)
                    return (user != null && user.IsAdmin()) ? valueIfAdmin : valueIfNull;

                var attemptConversion = value.TryConvertTo<bool>();

                // The Attempt is used as a bool to test success, and its Result is used only when
                // the conversion succeeded.
                return attemptConversion ? attemptConversion.Result : valueIfNull;
            }
        }
    }
}
