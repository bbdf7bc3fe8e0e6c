/*
 * Creates the database tables that hold forms, workflows, prevalue sources and data sources, then
 * fills each of them from the existing definitions when it still has no rows. The constructor
 * builds the storage objects that the copy steps receive alongside the injected services. Migrate
 * creates the tables first and only then runs the copy steps, which write into them. Each table is
 * checked before it is created, and each copy step is checked for existing records before it runs.
 * A database that already has these tables or rows therefore keeps them, and nothing is copied
 * twice.
 */
using Umbraco.Core.Cache;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Scoping;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Persistence.Dtos;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.FileSystem;
using Umbraco.Forms.Data.Storage;
using Umbraco.Web;

namespace Umbraco.Forms.Core.Migrations.V_8_5_0
{
    /// <summary>
    /// The attribute sets Run as the lowest runtime level for this migration type.
    /// </summary>
    [RuntimeLevel(MinLevel = Umbraco.Core.RuntimeLevel.Run)]
    public class AddFormsDbStorage : FormsMigrationBase
    {
        /// <summary>
        /// These four storage fields are built inside the constructor rather than injected, whereas
        /// the matching service fields come in as parameters.
        /// </summary>
        private readonly IFormStorage _formStorage;
        private readonly IFormService _formService;
        private readonly IWorkflowServices _workflowServices;
        private readonly IWorkflowStorage _workflowStorage;
        private readonly IPrevalueSourceService _prevalueSourceService;
        private readonly IPrevalueSourceStorage _prevalueSourceStorage;
        private readonly IDataSourceService _dataSourceService;
        private readonly IDataSourceStorage _dataSourceStorage;
        private readonly ILogger _logger;

        public AddFormsDbStorage(
            IMigrationContext context,
            IFormService formService,
            IWorkflowServices workflowServices,
            IPrevalueSourceService prevalueSourceService,
            IDataSourceService dataSourceService,
            IUserFormSecurityStorage userFormSecurityStorage,
            IRecordStorage recordStorage,
            FormsFileSystemForSavedData fileSystem,
            IUmbracoContextAccessor umbracoContextAccessor,
            IScopeProvider scopeProvider,
            IAppPolicyCache appCache,
            IFormsConfig config,
            ILogger logger) : base(context)
        {
            // FormStorage must be assigned first, because the WorkflowStorage built below takes
            // _formStorage as an argument; if the order were swapped, it would receive null.
            _formStorage = new FormStorage(userFormSecurityStorage, recordStorage, fileSystem, umbracoContextAccessor, scopeProvider, appCache, config,logger);
            _formService = formService;
            _workflowServices = workflowServices;
            _workflowStorage = new WorkflowStorage(_formStorage, fileSystem, scopeProvider,logger);
            _prevalueSourceService = prevalueSourceService;
            _prevalueSourceStorage = new PrevalueSourceStorage(fileSystem, scopeProvider,logger);
            _dataSourceService = dataSourceService;
            _dataSourceStorage = new DataSourceStorage(fileSystem, scopeProvider, logger);
            _logger = logger;
        }

        public override void Migrate()
        {
            Logger.Debug<AddFormsDbStorage>("Adding tables required to run Umbraco Forms with definitions stored in the database");

            // TableExists guards each Create.Table call, so a table that already exists is logged
            // and left as it is instead of being created a second time.
            if (TableExists(FormDto.TableName))
            {
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", FormDto.TableName);
            }
            else
            {
                // The unique constraints on the Key columns of these four tables are added
                // separately, in AddFormKeysAndIndexes.
                Create.Table<FormDto>().Do();
            }

            if (TableExists(WorkflowDto.TableName))
            {
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", WorkflowDto.TableName);
            }
            else
            {
                Create.Table<WorkflowDto>().Do();
            }

            if (TableExists(PrevalueSourceDto.TableName))
            {
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", PrevalueSourceDto.TableName);
            }
            else
            {
                Create.Table<PrevalueSourceDto>().Do();
            }

            if (TableExists(DataSourceDto.TableName))
            {
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", DataSourceDto.TableName);
            }
            else
            {
                Create.Table<DataSourceDto>().Do();
            }

            // Copying runs only when the destination table is empty. Forms and workflows are
            // copied in one step, and that step is gated on the form table alone, so rows already
            // in the workflow table do not stop it.
            if (!ContainsRecords<FormDto>())
            {
                new FormFilesAndWorkflowFilesToDb(_formService, _formStorage, _workflowServices, _workflowStorage, _logger).Migrate();
            }

            if (!ContainsRecords<PrevalueSourceDto>())
            {
                // Prevalue sources are copied only when their table has no rows.
                new PrevalueSourceFilesToDb(_prevalueSourceService, _prevalueSourceStorage, _logger).Migrate();
            }

            if (!ContainsRecords<DataSourceDto>())
            {
                // Data sources are copied only when their table has no rows.
                new DataSourceFilesToDb(_dataSourceService, _dataSourceStorage, _logger).Migrate();
            }
        }
    }
}
