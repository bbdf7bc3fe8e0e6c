using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Models.Membership;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Security
{
    internal static class FormsSecurityExtensions
    {

        /// <summary>
        /// Returns the folder keys that limit a user's access, where empty means no folder
        /// restriction. Individual user start folders win over group ones; group folders count only
        /// when the user-group security setting is on and the user has no individual security.
        /// </summary>
        public static IEnumerable<Guid> GetStartFolderKeysForUser(this IFormsSecurity formSecurity, IUser user, IUserSecurityStorage userSecurityStorage, IUserStartFolderStorage userStartFolderStorage, IUserGroupStartFolderStorage userGroupStartFolderStorage, IUserGroupSecurityStorage userGroupSecurityStorage, bool isManageSecurityWithUserGroupsConfigured)
        {
            List<Guid> startFolderKeys = userStartFolderStorage.GetStartFolderKeys(user.Id).ToList();
            if (startFolderKeys.Any()) // The user start folders have precedence over the user group start folders, so return these if they have any.
            {
                return startFolderKeys;
            }
            else if ((user.Groups == null || !user.Groups.Any()) || !isManageSecurityWithUserGroupsConfigured) // If the user haven't been added to any user-group or the Umbraco backoffice Manage Security with user groups setting is disabled we will just return empty.
            {
                return Enumerable.Empty<Guid>(); // The user doesn't have any start folders and are not part of any user groups giving them folder access, or the manage security setting is disabled.
            }
            else if (userSecurityStorage.GetUserSecurity(user.Id) != null) // If the user has any individual user security then we will ignore any user group securities and return empty
            {
                return Enumerable.Empty<Guid>(); // The user has individual user security, it takes presedense over any user group securities, so the user doesn't have any start folders.
            }

            // Folders from several groups are unioned, so a user in groups A and B sees both sets
            // of folders.
            List<Guid> userGroupsStartFolders = new List<Guid>();
            foreach (IReadOnlyUserGroup userGroup in user.Groups)
            {
                // Groups without the forms section grant nothing here and are skipped.
                if (!userGroup.AllowedSections.Contains("forms"))
                {
                    continue;
                }

                UserGroupSecurity userGroupSecurity = userGroupSecurityStorage.GetUserGroupSecurity(userGroup.Id);

                // If the user group doesn't have any security setup, or it doesn't have view entries or manage folders permissions we can't grant it special access to folders and will skip it
                if (userGroupSecurity == null || (!userGroupSecurity.ManageForms && !userGroupSecurity.ViewEntries))
                {
                    continue;
                }

                // An empty list from any qualifying group lifts every restriction, so one
                // unrestricted group makes the user unrestricted even if other groups have
                // folders.
                List<Guid> userGroupStartFolders = userGroupStartFolderStorage.GetStartFolderKeys(userGroup.Id).ToList();

                // If one of the connected user groups doesn't have any folder restrictions we return no restrictions for the user since it would have least permissions and access to folders at all in the Umbraco backoffice.
                if (!userGroupStartFolders.Any())
                {
                    return Enumerable.Empty<Guid>();
                }

                userGroupsStartFolders.AddRange(userGroupStartFolders);
            }

            // We've added start folders from all the user groups, so we'll just return them.
            return userGroupsStartFolders.Distinct();
        }
    }
}
