/*
 * Creates the database tables for forms, workflows, prevalue sources and data sources, then copies
 * the definitions held in files into them. The migration builds its own file-backed storage
 * objects and pairs each one with an injected service. It hands each pair to a helper that reads
 * every item from storage and inserts it through the service. Tables are created before any helper
 * runs so that the inserts have a target. Forms are read before workflows because only workflows
 * referenced by a form are copied.
 */
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Mapping;
using Umbraco.Core.Migrations;
using Umbraco.Core.Scoping;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Persistence.Dtos;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.FileSystem;
using Umbraco.Forms.Data.Storage;
using Umbraco.Web;

namespace Umbraco.Forms.Core.Migrations.V_8_X_X
{
    /// <summary>
    /// The migration only runs when the runtime level is at least Run, so the injected services and
    /// file system are available.
    /// </summary>
    [RuntimeLevel(MinLevel = RuntimeLevel.Run)]
    public class AddFormsDbStorage : MigrationBase
    {
        private readonly IFormStorage _formStorage;
        private readonly IFormService _formService;
        private readonly IWorkflowServices _workflowServices;
        private readonly IWorkflowStorage _workflowStorage;
        private readonly IPrevalueSourceService _prevalueSourceService;
        private readonly IPrevalueSourceStorage _prevalueSourceStorage;
        private readonly IDataSourceService _dataSourceService;
        private readonly IDataSourceStorage _dataSourceStorage;
        private readonly UmbracoMapper _mapper;
        private readonly ILogger _logger;

        public AddFormsDbStorage(IMigrationContext context, IFormService formService,
            IWorkflowServices workflowServices, IPrevalueSourceService prevalueSourceService,
            IDataSourceService dataSourceService, UmbracoMapper mapper, IUserFormSecurityStorage userFormSecurityStorage, IRecordStorage recordStorage,
            FormsFileSystemForSavedData fileSystem, IUmbracoContextAccessor umbracoContextAccessor,
            IScopeProvider scopeProvider, IAppPolicyCache appCache, IFormsConfig config,
            ILogger logger) : base(context)
        {
            // The storage objects are built here from the saved-data file system and act as the
            // read side of the copy. The injected services receive the inserts.
            _formStorage = new FormStorage(userFormSecurityStorage, recordStorage, fileSystem,
                umbracoContextAccessor, scopeProvider, appCache, config, logger);
            _formService = formService;
            _workflowServices = workflowServices;
            // Workflow storage takes the form storage built on the line above, so the order of
            // these two constructions matters.
            _workflowStorage = new WorkflowStorage(_formStorage, fileSystem, scopeProvider, logger);
            _prevalueSourceService = prevalueSourceService;
            _prevalueSourceStorage = new PrevalueSourceStorage(fileSystem, scopeProvider, logger);
            _dataSourceService = dataSourceService;
            _dataSourceStorage = new DataSourceStorage(fileSystem, scopeProvider, logger);
            _mapper = mapper;
            _logger = logger;
        }

        /// <summary>
        /// The steps run in a fixed order: create the four tables, then copy forms with their
        /// workflows, then prevalue sources, then data sources.
        /// </summary>
        public override void Migrate()
        {
            Logger.Debug<AddFormsDbStorage>("Adding tables required to run Umbraco Forms with definitions stored in the database");

            // Each table is created only when it is absent. If it already exists, the migration
            // logs that at debug level and continues, so the copy steps still run.
            if (TableExists("UFForms"))
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", "UFForms");
            else
                Create.Table<FormDto>().Do();

            if (TableExists("UFWorkflows"))
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", "UFWorkflows");
            else
                Create.Table<WorkflowDto>().Do();

            if (TableExists("UFPrevalueSource"))
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", "UFPrevalueSource");
            else
                Create.Table<PrevalueSourceDto>().Do();

            if (TableExists("UFDataSource"))
                Logger.Debug<AddFormsDbStorage>("The Umbraco Forms DB table {TableName} already exists", "UFDataSource");
            else
                Create.Table<DataSourceDto>().Do();

            // Move the old file-based Forms and Workflows to the database
            var formMigration = new FormFilesAndWorkflowFilesToDb(_formService, _formStorage, _workflowServices, _workflowStorage, _logger);
            // Each helper loads its whole source list into memory before inserting anything.
            formMigration.Migrate();

            // Move the old file-based PrevalueSources and DataSources to the database
            var prevalueSourceMigration = new PrevalueSourceFilesToDb(_prevalueSourceService, _prevalueSourceStorage, _logger);
            prevalueSourceMigration.Migrate();

            var dataSourceMigration = new DataSourceFilesToDb(_dataSourceService, _dataSourceStorage, _logger);
            dataSourceMigration.Migrate();
        }
    }

    /// <summary>
    /// Copies form definitions from file storage into the form service, then copies only the
    /// workflows those forms reference.
    /// </summary>
    internal class FormFilesAndWorkflowFilesToDb
    {
        private readonly IFormService _formService;
        private readonly IFormStorage _formStorage;
        private readonly IWorkflowServices _workflowServices;
        private readonly IWorkflowStorage _workflowStorage;
        private readonly ILogger _logger;

        public FormFilesAndWorkflowFilesToDb(IFormService formService, IFormStorage formStorage,
            IWorkflowServices workflowServices, IWorkflowStorage workflowStorage, ILogger logger)
        {
            _formService = formService;
            _formStorage = formStorage;
            _workflowServices = workflowServices;
            _workflowStorage = workflowStorage;
            _logger = logger;
        }

        public void Migrate()
        {
            // The list is materialized once, so the forms being inserted are the ones read at this
            // moment.
            var forms = _formStorage.GetForms("").ToList();
            // A workflow id that appears in several forms is recorded only once, because a set
            // keeps each id a single time.
            var formWorkflows = new System.Collections.Generic.HashSet<Guid>();

            foreach (var form in forms)
            {
                _logger.Debug<FormFilesAndWorkflowFilesToDb>("Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "form", form.Name, form.Id);

                // Migrate the forms 
                _formService.Insert(form);

                foreach (Guid id in form.WorkflowIds)
                    formWorkflows.Add(id);
            }

            // All stored workflows are read, then filtered to the ids collected above. A workflow
            // with no owning form is not copied, and a null name is replaced with an empty string
            // before logging and insert.
            IWorkflow[] workflows = _workflowStorage.GetAllWorkFlows().ToArray();

            // We only want to migrate the actual form workflows, not any other workflows
            foreach (IWorkflow workflow in workflows.Where(workflow => formWorkflows.Contains(workflow.Id)))
            {
                // Just some extra sanity
                if (workflow.Name is null)
                    workflow.Name = "";

                _logger.Debug<FormFilesAndWorkflowFilesToDb>("Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "workflow", workflow.Name, workflow.Id);
                _workflowServices.Insert(workflow);
            }
        }
    }

    /// <summary>
    /// Copies every prevalue source from file storage into the prevalue source service, with no
    /// filtering.
    /// </summary>
    internal class PrevalueSourceFilesToDb
    {
        private readonly IPrevalueSourceService _prevalueSourceService;
        private readonly IPrevalueSourceStorage _prevalueSourceStorage;
        private readonly ILogger _logger;

        public PrevalueSourceFilesToDb(IPrevalueSourceService prevalueSourceService, IPrevalueSourceStorage prevalueSourceStorage, ILogger logger)
        {
            _prevalueSourceService = prevalueSourceService;
            _prevalueSourceStorage = prevalueSourceStorage;
            _logger = logger;
        }

        /// <summary>
        /// Returns the same list that was read and inserted, so a caller can see exactly what was
        /// copied.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IFieldPreValueSource> Migrate()
        {
            var prevalues = _prevalueSourceStorage.GetAllPrevalueSources().ToList();

            foreach (var p in prevalues)
            {
                _logger.Debug<PrevalueSourceFilesToDb>("Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "prevalue", p.Name, p.Id);
                _prevalueSourceService.Insert(p);
            }

            return prevalues;
        }
    }

    /// <summary>
    /// Copies every data source from file storage into the data source service, with no filtering.
    /// </summary>
    internal class DataSourceFilesToDb
    {
        private readonly IDataSourceService _dataSourceService;
        private readonly IDataSourceStorage _dataSourceStorage;
        private readonly ILogger _logger;

        public DataSourceFilesToDb(IDataSourceService dataSourceService, IDataSourceStorage dataSourceStorage, ILogger logger)
        {
            _dataSourceService = dataSourceService;
            _dataSourceStorage = dataSourceStorage;
            _logger = logger;
        }

        /// <summary>
        /// Returns the materialized list of data sources that were passed to the insert.
        /// </summary>
        public System.Collections.Generic.IEnumerable<FormDataSource> Migrate()
        {
            var datasources = _dataSourceStorage.GetAllDataSources().ToList();

            foreach (var d in datasources)
            {
                _logger.Debug<DataSourceFilesToDb>("Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "datasource", d.Name, d.Id);
                _dataSourceService.Insert(d);
            }

            return datasources;
        }
    }
}
