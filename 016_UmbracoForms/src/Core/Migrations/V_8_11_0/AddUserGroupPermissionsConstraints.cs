/*
 * Adds keys to the user group permission tables, which must already exist. The group-wide table is
 * keyed by group id and the per-form table by its own id. A unique constraint on group id plus
 * form allows only one per-form row for each group and form.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddUserGroupPermissionsConstraints : FormsMigrationBase
    {
        public AddUserGroupPermissionsConstraints(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddUserGroupPermissionsConstraints>(
                $"Adding constraints and indexes required to store user group permissions.");

            AddPrimaryKey<UserGroupSecurity>("UFUserGroupSecurity", nameof(UserGroupSecurity.UserGroupId));
            AddPrimaryKey<UserGroupFormSecurity>("UFUserGroupFormSecurity", nameof(UserGroupFormSecurity.Id));
            AddUniqueConstraint<UserGroupFormSecurity>("UFUserGroupFormSecurity",
                nameof(UserGroupFormSecurity.UserGroupId), nameof(UserGroupFormSecurity.Form));
        }
    }
}
