/*
 * Creates the folder table if it is missing, and adds a FolderKey column to the form table so that
 * a form can point to a folder. The constraints between the two tables are added in
 * AddFormFoldersConstraints.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_8_0
{
    [RuntimeLevel(MinLevel = Umbraco.Core.RuntimeLevel.Run)]
    public class AddFormFolders : FormsMigrationBase
    {
        public AddFormFolders(IMigrationContext context) : base(context)
        {

        }

        public override void Migrate()
        {
            Logger.Debug<AddFormFolders>("Adding tables required to store forms within folders");

            // If the folder table already exists, it is logged and left as it is, and the
            // migration goes on to the column.
            if (TableExists(FolderDto.TableName))
            {
                Logger.Debug<AddFormFolders>("The Umbraco Forms DB table {TableName} already exists", FolderDto.TableName);
            }
            else
            {
                Create.Table<FolderDto>(withoutKeysAndIndexes: false).Do();
            }

            // The new column is added whether or not the folder table was just created.
            AddColumn<FormDto>(FormDto.TableName, nameof(FormDto.FolderKey));
        }
    }
}
