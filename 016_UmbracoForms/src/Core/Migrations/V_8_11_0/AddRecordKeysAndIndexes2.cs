/*
 * Adds an index named IX_datastring_recordfield on the Key column of the string-data table, using
 * the base class's AddIndex helper with the table, column and index name.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddRecordKeysAndIndexes2 : FormsMigrationBase
    {
        public AddRecordKeysAndIndexes2(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddRecordKeysAndIndexes2>($"Adding index to the UFRecordDataLongString table.");

            // The column name comes from nameof on the DTO property, so renaming that property
            // changes which column is indexed.
            AddIndex("UFRecordDataString", nameof(RecordFieldDataString.Key),
                "IX_datastring_recordfield");

        }
    }
}
