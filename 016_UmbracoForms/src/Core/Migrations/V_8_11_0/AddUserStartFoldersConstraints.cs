/*
 * Adds keys and indexes to the user start folders table, which must already exist. The composite
 * primary key on user id and folder key allows each pairing only once. The foreign key ties
 * FolderKey to Key in the folders table, so each row must name an existing folder. Separate
 * indexes cover lookups by either column.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddUserStartFoldersConstraints : FormsMigrationBase
    {
        public AddUserStartFoldersConstraints(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddUserStartFoldersConstraints>(
                $"Adding constraints and indexes required to store user start folders.");

            AddPrimaryKey<UserStartFolder>("UFUserStartFolders", nameof(UserStartFolder.UserId),
                nameof(UserStartFolder.FolderKey));

            AddForeignKey<UserStartFolder, FolderDto>("UFUserStartFolders", "UFFolders",
                "FolderKey", "Key", x => x.FolderKey, x => x.Key);

            AddIndex("UFUserStartFolders", nameof(UserStartFolder.UserId));
            AddIndex("UFUserStartFolders", nameof(UserStartFolder.FolderKey));

        }
    }
}
