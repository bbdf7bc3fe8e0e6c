/*
 * Links folders into a tree and forms to folders. It adds a unique Key on folders, foreign keys
 * from folder ParentKey and form FolderKey to the folder Key, and indexes on both of those
 * referencing columns.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_8_0
{
    [RuntimeLevel(MinLevel = Umbraco.Core.RuntimeLevel.Run)]
    public class AddFormFoldersConstraints : FormsMigrationBase
    {
        public AddFormFoldersConstraints(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddFormFoldersConstraints>("Adding constraints to tables required to store forms within folders");

            // Folder DTO
            AddUniqueConstraint<FolderDto>(FolderDto.TableName, nameof(FolderDto.Key));
            // The unique constraint on Key comes first, because this foreign key and the one below
            // both reference FolderDto.Key. This one points a folder's ParentKey at another folder
            // in the same table.
            AddForeignKey<FolderDto, FolderDto>(FolderDto.TableName, FolderDto.TableName, nameof(FolderDto.ParentKey), nameof(FolderDto.Key), x => x.ParentKey, x => x.Key, true);

            // Form DTO
            AddForeignKey<FormDto, FolderDto>(FormDto.TableName, FolderDto.TableName, nameof(FormDto.FolderKey), nameof(FolderDto.Key), x => x.FolderKey, x => x.Key, true);

            // The referencing columns are indexed to support finding a folder's child folders and
            // the forms inside a folder.
            AddIndex(FolderDto.TableName, nameof(FolderDto.ParentKey), "");
            AddIndex(FormDto.TableName, nameof(FormDto.FolderKey), "");
        }
    }
}
