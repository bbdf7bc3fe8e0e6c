/*
 * Adds keys and indexes to the user group start folders table, mirroring the per-user table. A
 * composite primary key on group id and folder key lets each pair appear once. A foreign key from
 * FolderKey to Key in the folders table means a row must point at an existing folder. One index is
 * added per key column.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_12_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddUserGroupStartFoldersConstraints : FormsMigrationBase
    {
        public AddUserGroupStartFoldersConstraints(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddUserGroupStartFoldersConstraints>(
                $"Adding constraints and indexes required to store user start folders.");

            AddPrimaryKey<UserGroupStartFolder>("UFUserGroupStartFolders", nameof(UserGroupStartFolder.UserGroupId),
                nameof(UserGroupStartFolder.FolderKey));

            AddForeignKey<UserGroupStartFolder, FolderDto>("UFUserGroupStartFolders", "UFFolders",
                "FolderKey", "Key", x => x.FolderKey, x => x.Key);

            AddIndex("UFUserGroupStartFolders", nameof(UserGroupStartFolder.UserGroupId));
            AddIndex("UFUserGroupStartFolders", nameof(UserGroupStartFolder.FolderKey));

        }
    }
}
