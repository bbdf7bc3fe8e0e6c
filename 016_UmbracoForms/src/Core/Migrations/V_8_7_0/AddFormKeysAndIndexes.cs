/*
 * Adds a unique constraint on the Key column of the form, data source, prevalue source and
 * workflow tables. It also indexes the workflow table's FormId column, which links each workflow
 * to its form. All of this goes through the base class helpers.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Migrations;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Migrations.V_8_7_0
{
    [RuntimeLevel(MinLevel = Umbraco.Core.RuntimeLevel.Run)]
    public class AddFormKeysAndIndexes : FormsMigrationBase
    {
        public AddFormKeysAndIndexes(IMigrationContext context) : base(context)
        {
        }

        public override void Migrate()
        {
            Logger.Debug<AddFormKeysAndIndexes>("Adding keys and indexes for form tables.");

            // Forms DTO
            AddUniqueConstraint<FormDto>(FormDto.TableName, nameof(FormDto.Key));

            // Datasource DTO
            AddUniqueConstraint<DataSourceDto>(DataSourceDto.TableName, nameof(DataSourceDto.Key));

            // Prevalue source DTO
            AddUniqueConstraint<PrevalueSourceDto>(PrevalueSourceDto.TableName, nameof(PrevalueSourceDto.Key));

            // Workflows DTO
            AddUniqueConstraint<WorkflowDto>(WorkflowDto.TableName, nameof(WorkflowDto.Key));
            // Only the workflow table gets an extra index here, on the column that refers to its
            // form.
            AddIndex(WorkflowDto.TableName, nameof(WorkflowDto.FormId), "");
        }
    }
}
