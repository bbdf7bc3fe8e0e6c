/*
 * Adds primary keys, foreign keys, indexes and a unique constraint to the record and user security
 * tables. This ties each stored field value to its record field, and each record field to its
 * record.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_7_0
{
    [RuntimeLevel(MinLevel = Umbraco.Core.RuntimeLevel.Run)]
    public class AddRecordKeysAndIndexes : FormsMigrationBase
    {
        public AddRecordKeysAndIndexes(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddRecordKeysAndIndexes>("Adding keys and indexes for record tables.");

            // Each of the four typed field value tables (bit, date-time, integer and long string)
            // gets a primary key on its Id.
            AddPrimaryKey<RecordFieldDataBit>(RecordFieldDataBit.TableName, nameof(RecordFieldDataBit.Id));
            AddPrimaryKey<RecordFieldDataDateTime>(RecordFieldDataDateTime.TableName, nameof(RecordFieldDataDateTime.Id));
            AddPrimaryKey<RecordFieldDataInteger>(RecordFieldDataInteger.TableName, nameof(RecordFieldDataInteger.Id));
            AddPrimaryKey<RecordFieldDataLongString>(RecordFieldDataLongString.TableName, nameof(RecordFieldDataLongString.Id));

            // Each record field's Record column must match an Id in the record table. Below it,
            // each typed value row's Key must match a record field's Key.
            AddForeignKey<RecordField, Record>(RecordField.TableName, Record.TableName, nameof(RecordField.Record), nameof(Record.Id), x => x.Record, x => x.Id, false);
            AddForeignKey<RecordFieldDataBit, RecordField>(RecordFieldDataBit.TableName, RecordField.TableName, nameof(RecordFieldDataBit.Key), nameof(RecordField.Key), x => x.Key, x => x.Key, false);
            AddForeignKey<RecordFieldDataDateTime, RecordField>(RecordFieldDataDateTime.TableName, RecordField.TableName, nameof(RecordFieldDataDateTime.Key), nameof(RecordField.Key), x => x.Key, x => x.Key, false);
            AddForeignKey<RecordFieldDataInteger, RecordField>(RecordFieldDataInteger.TableName, RecordField.TableName, nameof(RecordFieldDataInteger.Key), nameof(RecordField.Key), x => x.Key, x => x.Key, false);
            AddForeignKey<RecordFieldDataLongString, RecordField>(RecordFieldDataLongString.TableName, RecordField.TableName, nameof(RecordFieldDataLongString.Key), nameof(RecordField.Key), x => x.Key, x => x.Key, false);

            // Each typed value table's Key, the column used by the foreign keys above, is indexed.
            AddIndex(RecordFieldDataBit.TableName, nameof(RecordFieldDataBit.Key), "");
            AddIndex(RecordFieldDataDateTime.TableName, nameof(RecordFieldDataDateTime.Key), "");
            AddIndex(RecordFieldDataInteger.TableName, nameof(RecordFieldDataInteger.Key), "");
            AddIndex(RecordFieldDataLongString.TableName, nameof(RecordFieldDataLongString.Key), "");

            // With UserSecurity keyed on User, each user has at most one user security row.
            AddPrimaryKey<UserSecurity>(UserSecurity.TableName, nameof(UserSecurity.User));
            AddPrimaryKey<UserFormSecurity>(UserFormSecurity.TableName, nameof(UserFormSecurity.Id));
            // The unique constraint is on the pair of columns, so a user can have only one
            // UserFormSecurity row per form. For example, user 5 may have rows for forms A and B,
            // but not two rows for form A.
            AddUniqueConstraint<UserFormSecurity>(UserFormSecurity.TableName, nameof(UserFormSecurity.User), nameof(UserFormSecurity.Form));
        }
    }
}
