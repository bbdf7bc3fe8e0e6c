/*
 * Creates the record audit table from its DTO when it is absent. When a table of that name already
 * exists, it logs at debug level and leaves the schema untouched, so rerunning the migration is
 * harmless.
 */
using Umbraco.Core.Services;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_11_0
{
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddRecordAudit : MigrationBase
    {
        public AddRecordAudit(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddRecordAudit>($"Adding record audit table.");

            if (TableExists("UFRecordAudit"))
            {
                Logger.Debug<AddRecordAudit>("The Umbraco Forms DB table {TableName} already exists", "UFRecordAudit");
            }
            else
            {
                Create.Table<RecordAudit>().Do();
            }
        }
    }
}
