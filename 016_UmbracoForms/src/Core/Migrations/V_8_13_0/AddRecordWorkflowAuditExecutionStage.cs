/*
 * Adds the ExecutionStage column, defined by the RecordWorkflowAudit DTO, to the workflow audit
 * table, but only when no column of that name is present, so rerunning just logs.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_13_0
{

    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddRecordWorkflowAuditExecutionStage : FormsMigrationBase
    {
        public AddRecordWorkflowAuditExecutionStage(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddRecordCultureColumn>($"Adding execution stage field to the workflow audit table.");

            // The column is checked by a literal name, while the log and the add use nameof on the
            // DTO property; both must stay equal for the existence check to work.
            if (ColumnExists("UFRecordWorkflowAudit", "ExecutionStage"))
            {
                Logger.Debug<AddRecordCultureColumn>($"The '{nameof(RecordWorkflowAudit.ExecutionStage)}' column on {{TableName}} already exists", "UFRecordWorkflowAudit");
            }
            else
            {
                AddColumn<RecordWorkflowAudit>("UFRecordWorkflowAudit", nameof(RecordWorkflowAudit.ExecutionStage));
            }

        }
    }
}
