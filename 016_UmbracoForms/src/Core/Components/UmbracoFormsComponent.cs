/*
 * Sets up Umbraco Forms when the site starts and tears down its event wiring when the site shuts
 * down. Initialize first runs the Forms database migration plan. It then hooks static back-office
 * events to add Forms settings to the client variables and to hide a dashboard tab. Next it
 * registers the Forms Examine indexes, unlocking stale Lucene locks first, and subscribes to Forms
 * and member events. Most handlers turn a create, save or delete into a cache refresh or removal,
 * an index update, a log entry, or default permissions for a new form. Terminate removes the
 * instance subscriptions that Initialize added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using Examine;
using Examine.LuceneEngine.Providers;
using Lucene.Net.Store;
using Umbraco.Core.Composing;
using Umbraco.Core.Events;
using Umbraco.Core.Migrations;
using Umbraco.Core.Migrations.Upgrade;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;
using Umbraco.Core.Services.Implement;
using Umbraco.Forms.Core.Cache;
using Umbraco.Forms.Core.Data.RecordIndex;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Extensions;
using Umbraco.Forms.Core.Migrations;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;
using Umbraco.Web;
using Umbraco.Web.Cache;
using Umbraco.Web.Editors;
using Umbraco.Web.JavaScript;
using Umbraco.Web.Models.ContentEditing;

namespace Umbraco.Forms.Core.Components
{
    /// <summary>
    /// Umbraco calls Initialize once at startup and Terminate at shutdown, and the injected
    /// services are shared by both. Handlers for the storage interfaces (IFormStorage,
    /// IWorkflowStorage and so on) go through _distributedCache. Handlers for the service
    /// interfaces go through _formsDbDistributedCache.
    /// </summary>
    public class UmbracoFormsComponent : IComponent
    {
        /// <summary>
        /// Used only by ExecuteDatabaseUpgrades, together with _migrationBuilder and
        /// _keyValueService, to run the migration plan.
        /// </summary>
        private readonly IScopeProvider _scopeProvider;
        private readonly IMigrationBuilder _migrationBuilder;
        private readonly IKeyValueService _keyValueService;

        [Obsolete("Use IFormsDbDistributedCache")]
        private readonly DistributedCache _distributedCache;
        /// <summary>
        /// Receives the cache refreshes for the service-side events (IFormService,
        /// IWorkflowServices, IDataSourceService, IPrevalueSourceService and folders).
        /// _distributedCache handles the storage-side events.
        /// </summary>
        private readonly IFormsDbDistributedCache _formsDbDistributedCache;

        private readonly IFormStorage _formStorage;
        private readonly IFormService _formService;
        private readonly IWorkflowServices _workflowServices;
        private readonly IDataSourceService _dataSourceService;
        private readonly IPrevalueSourceService _prevalueSourceService;
        private readonly IDataSourceStorage _dataSourceStorage;
        private readonly IPrevalueSourceStorage _prevalueSourceStorage;
        private readonly IRecordStorage _recordStorage;
        private readonly IFormsIndexPopulator _formsIndexPopulator;
        /// <summary>
        /// Used only to clear a member's runtime cache entry after that member is saved.
        /// </summary>
        private readonly Umbraco.Core.Cache.AppCaches _appCaches;
        private readonly IWorkflowStorage _workflowStorage;
        private readonly IFormsIndexCreator _formsIndexCreator;
        private readonly IExamineManager _examineManager;
        private readonly IUserService _userService;
        private readonly IUserFormSecurityStorage _userFormSecurityStorage;
        private readonly IUserGroupFormSecurityStorage _userGroupFormSecurityStorage;
        private readonly ILogger _logger;
        /// <summary>
        /// Provides the current back-office user for new-form permissions and for the saved and
        /// deleted log entries. Those calls therefore need an Umbraco context to exist when the
        /// event fires.
        /// </summary>
        private readonly IUmbracoContextAccessor _umbracoContextAccessor;
        /// <summary>
        /// Only stores the injected dependencies. No events are wired and no work is done until
        /// Initialize runs.
        /// </summary>
        public UmbracoFormsComponent(
            IScopeProvider scopeProvider,
            IMigrationBuilder migrationBuilder,
            IKeyValueService keyValueService,
            IWorkflowStorage workflowStorage,
            IFormsIndexCreator formsIndexCreator,
            IExamineManager examineManager,
            ILogger logger,
            DistributedCache distributedCache,
            IFormsDbDistributedCache formsDbDistributedCache,
            IFormStorage formStorage,
            IFormService formService,
            IWorkflowServices workflowServices,
            IDataSourceService dataSourceService,
            IPrevalueSourceService prevalueSourceService,
            IDataSourceStorage dataSourceStorage,
            IPrevalueSourceStorage prevalueSourceStorage,
            IRecordStorage recordStorage,
            IFormsIndexPopulator formsIndexPopulator,
            Umbraco.Core.Cache.AppCaches appCaches,
            IUserService userService,
            IUserFormSecurityStorage userFormSecurityStorage,
            IUserGroupFormSecurityStorage userGroupFormSecurityStorage,
            IUmbracoContextAccessor umbracoContextAccessor)
        {
            _scopeProvider = scopeProvider;
            _migrationBuilder = migrationBuilder;
            _keyValueService = keyValueService;
            _workflowStorage = workflowStorage;
            _formsIndexCreator = formsIndexCreator;
            _examineManager = examineManager;
            _logger = logger;
            _distributedCache = distributedCache;
            _formsDbDistributedCache = formsDbDistributedCache;
            _formStorage = formStorage;
            _formService = formService;
            _workflowServices = workflowServices;
            _dataSourceService = dataSourceService;
            _prevalueSourceService = prevalueSourceService;
            _dataSourceStorage = dataSourceStorage;
            _prevalueSourceStorage = prevalueSourceStorage;
            _recordStorage = recordStorage;
            _formsIndexPopulator = formsIndexPopulator;
            _appCaches = appCaches;
            _userService = userService;
            _userFormSecurityStorage = userFormSecurityStorage;
            _userGroupFormSecurityStorage = userGroupFormSecurityStorage;
            _umbracoContextAccessor = umbracoContextAccessor;
        }

        /// <summary>
        /// This will remove the Forms install dashboard
        /// </summary>
        private void EditorModelEventManager_SendingDashboardModel(
            HttpActionExecutedContext sender,
            EditorModelEventArgs<IEnumerable<Tab<Umbraco.Core.Dashboards.IDashboardSlim>>> e)
            => e.Model = e.Model.Where(x => x.Alias != "InstallUmbracoForms");

        /// <summary>
        /// This will populate the JS server variables object
        /// </summary>
        private void ServerVariablesParser_Parsing(object sender, Dictionary<string, object> dictionary)
        {
            // The two steps are independent. Each one only writes when its parent key
            // ("application" or "umbracoPlugins") is already in the dictionary.
            EnsureServerTimeOffSetExistsInServerVariables(dictionary);
            AddFormsConfigurationToServerVariables(dictionary);
        }

        /// <summary>
        /// Ensures the server time offset variable exists in the application server variables
        /// </summary>
        private static void EnsureServerTimeOffSetExistsInServerVariables(Dictionary<string, object> dictionary)
        {
            // If there is no "application" entry, nothing is added. The cast below throws
            // InvalidCastException if that entry is not a Dictionary<string, object>.
            if (dictionary.ContainsKey("application"))
            {
                var applicationDictionary = (Dictionary<string, object>)dictionary["application"];
                // An existing serverTimeOffset is left untouched, so a value set by another
                // handler wins.
                if (!applicationDictionary.ContainsKey("serverTimeOffset"))
                {
                    // The offset is in whole minutes, converted from a double and rounded. A
                    // server at UTC+05:30 gives 330, one at UTC-05:00 gives -300, and UTC gives 0.
                    applicationDictionary.Add("serverTimeOffset", Convert.ToInt32(DateTimeOffset.Now.Offset.TotalMinutes));
                }
            }
        }

        /// <summary>
        /// The DataMember names set the JSON keys the client reads under umbracoPlugins.forms, for
        /// example maxNumberOfColumnsInFormGroup.
        /// </summary>
        [DataContract]
        private class ClientSideConfiguration
        {
            [DataMember(Name = "maxNumberOfColumnsInFormGroup")]
            public int MaxNumberOfColumnsInFormGroup { get; set; }

            [DataMember(Name = "storeUmbracoFormsInDb")]
            public bool StoreUmbracoFormsInDb { get; set; }

            [DataMember(Name = "manageSecurityWithUserGroups")]
            public bool ManageSecurityWithUserGroups { get; set; }
        }

        private void AddFormsConfigurationToServerVariables(Dictionary<string, object> dictionary)
        {
            // Without an "umbracoPlugins" entry the client receives no forms configuration at all.
            if (dictionary.ContainsKey("umbracoPlugins"))
            {
                var umbracoPluginsDictionary = (Dictionary<string, object>)dictionary["umbracoPlugins"];
                // Dictionary.Add throws ArgumentException if a "forms" key already exists, so this
                // must run at most once per parsed dictionary.
                umbracoPluginsDictionary.Add("forms", new ClientSideConfiguration
                {
                    MaxNumberOfColumnsInFormGroup = GetMaxNumberOfColumnsInFormGroupFromConfiguration(),
                    StoreUmbracoFormsInDb = Configuration.StoreUmbracoFormsInDb,
                    ManageSecurityWithUserGroups = string.Equals(Configuration.GetSetting("ManageSecurityWithUserGroups"), "True", StringComparison.OrdinalIgnoreCase)
                });
            }
        }

        /// <summary>
        /// Get the value for maximum number of columns in a form group from configuration settings
        /// and if not a value return 12
        /// </summary>
        /// <returns></returns>
        private int GetMaxNumberOfColumnsInFormGroupFromConfiguration()
        {
            // The raw setting decides the result. Null or "" gives 12, "8" gives 8, and "abc"
            // gives 12. Any integer TryParse accepts, including "0" or "-3", is returned
            // unchanged.
            var maxNumberOfColumnInFormGroupString = Configuration.GetSetting("MaxNumberOfColumnsInFormGroup");
            if (string.IsNullOrEmpty(maxNumberOfColumnInFormGroupString))
            {
                return 12;
            }
            if (int.TryParse(maxNumberOfColumnInFormGroupString, out var maxNumberOfColumnInFormGroup))
            {
                return maxNumberOfColumnInFormGroup;
            }
            return 12;
        }

        /// <summary>
        /// Handlers in this group react to IFormStorage events and refresh or remove entries
        /// through _distributedCache.
        /// </summary>
        private void FormStorage_Created(object sender, FormEventArgs formEventArgs)
            => _distributedCache.RefreshFormsCache(formEventArgs.Form);

        private void FormStorage_Saved(object sender, FormEventArgs formEventArgs)
        {
            _distributedCache.RefreshFormsCache(formEventArgs.Form);
           // A save also refreshes every prevalue runtime entry, not just the form's own entry.
           // Creation refreshes only the form.
           _distributedCache.RefreshAllPreValueRuntimeCache();
        }

        private void FormStorage_Deleted(object sender, FormEventArgs formEventArgs)
        {
            // Removes the cache entry and logs with the current user's Id. The form object from
            // the event args is still available after the delete for the name and Id.
            _distributedCache.RemoveFormsCache(formEventArgs.Form);
            LogDeletedAction("Form", formEventArgs.Form.Name, formEventArgs.Form.Id);
        }

        //Delete workflows related to form
        private void FormStorage_Deleting(object sender, FormEventArgs formEventArgs)
            => _workflowStorage.DeleteWorkflowsByFrom(formEventArgs.Form);

        /// <summary>
        /// Folders are handled only through the service-side events and _formsDbDistributedCache.
        /// Creation is not logged, but save and delete are.
        /// </summary>
        private void FolderService_Created(object sender, FolderEventArgs formEventArgs)
            => _formsDbDistributedCache.RefreshFolder(formEventArgs.Folder);

        private void FolderService_Saved(object sender, FolderEventArgs formEventArgs)
        {
            _formsDbDistributedCache.RefreshFolder(formEventArgs.Folder);
            LogSavedAction("Folder", formEventArgs.Folder.Name, formEventArgs.Folder.Id);
        }

        private void FolderService_Deleted(object sender, FolderEventArgs formEventArgs)
        {
            _formsDbDistributedCache.RemoveFolder(formEventArgs.Folder);
            LogDeletedAction("Folder", formEventArgs.Folder.Name, formEventArgs.Folder.Id);
        }

        /// <summary>
        /// This group mirrors the storage-side form handlers but uses _formsDbDistributedCache.
        /// Saves are also logged here.
        /// </summary>
        private void FormService_Created(object sender, FormEventArgs formEventArgs)
            => _formsDbDistributedCache.RefreshForms(formEventArgs.Form);

        private void FormService_Saved(object sender, FormEventArgs formEventArgs)
        {
            _formsDbDistributedCache.RefreshForms(formEventArgs.Form);
            _formsDbDistributedCache.RefreshAllPreValueRuntime();
            LogSavedAction("Form", formEventArgs.Form.Name, formEventArgs.Form.Id);
        }

        private void FormService_Deleted(object sender, FormEventArgs formEventArgs)
        {
            _formsDbDistributedCache.RemoveForms(formEventArgs.Form);
            LogDeletedAction("Form", formEventArgs.Form.Name, formEventArgs.Form.Id);
        }

        //Delete workflows related to form
        private void FormService_Deleting(object sender, FormEventArgs formEventArgs)
            => _workflowServices.Delete(formEventArgs.Form);

        /// <summary>
        /// Workflow handlers only refresh or remove the cache. Unlike forms, data sources and
        /// prevalue sources, workflow changes are not logged.
        /// </summary>
        private void WorkflowStorage_Created(object sender, WorkflowEventArgs workflowEventArgs)
            => _distributedCache.RefreshWorkflowCache(workflowEventArgs.Workflow);

        private void WorkflowStorage_Saved(object sender, WorkflowEventArgs workflowEventArgs)
            => _distributedCache.RefreshWorkflowCache(workflowEventArgs.Workflow);

        private void WorkflowStorage_Deleted(object sender, WorkflowEventArgs workflowEventArgs)
            => _distributedCache.RemoveWorkflowCache(workflowEventArgs.Workflow);

        private void WorkflowService_Created(object sender, WorkflowEventArgs workflowEventArgs)
            => _formsDbDistributedCache.RefreshWorkflow(workflowEventArgs.Workflow);

        private void WorkflowService_Saved(object sender, WorkflowEventArgs workflowEventArgs)
            => _formsDbDistributedCache.RefreshWorkflow(workflowEventArgs.Workflow);

        private void WorkflowService_Deleted(object sender, WorkflowEventArgs workflowEventArgs)
            => _formsDbDistributedCache.RemoveWorkflow(workflowEventArgs.Workflow);

        /// <summary>
        /// Data source storage events refresh or remove the _distributedCache entry. Saves and
        /// deletes are logged with the type label "Datasource".
        /// </summary>
        private void DataSourceStorage_Created(
            object sender,
            FormDataSourceEventArgs dataSourceEventArgs)
            => _distributedCache.RefreshDataSourceCache(dataSourceEventArgs.FormDataSource);

        private void DataSourceStorage_Saved(
            object sender,
            FormDataSourceEventArgs dataSourceEventArgs)
        {
            _distributedCache.RefreshDataSourceCache(dataSourceEventArgs.FormDataSource);
            LogSavedAction(
                "Datasource",
                dataSourceEventArgs.FormDataSource.Name,
                dataSourceEventArgs.FormDataSource.Id);
        }

        private void DataSourceStorage_Deleted(
            object sender,
            FormDataSourceEventArgs dataSourceEventArgs)
        {
            _distributedCache.RemoveDataSourceCache(dataSourceEventArgs.FormDataSource);
            LogDeletedAction("Datasource", dataSourceEventArgs.FormDataSource.Name, dataSourceEventArgs.FormDataSource.Id);
        }

        /// <summary>
        /// Service-side data source events update _formsDbDistributedCache, with the same logging
        /// as the storage side.
        /// </summary>
        private void DataSourceService_Created(
            object sender,
            FormDataSourceEventArgs dataSourceEventArgs)
            => _formsDbDistributedCache.RefreshDataSource(dataSourceEventArgs.FormDataSource);

        private void DataSourceService_Saved(
            object sender,
            FormDataSourceEventArgs dataSourceEventArgs)
        {
            _formsDbDistributedCache.RefreshDataSource(dataSourceEventArgs.FormDataSource);
            LogSavedAction(
                "Datasource",
                dataSourceEventArgs.FormDataSource.Name,
                dataSourceEventArgs.FormDataSource.Id);
        }

        private void DataSourceService_Deleted(
            object sender,
            FormDataSourceEventArgs dataSourceEventArgs)
        {
            _formsDbDistributedCache.RemoveDataSource(dataSourceEventArgs.FormDataSource);
            LogDeletedAction("Datasource", dataSourceEventArgs.FormDataSource.Name, dataSourceEventArgs.FormDataSource.Id);
        }

        /// <summary>
        /// Prevalue source storage events go to _distributedCache. Saves and deletes are logged
        /// under "Prevalue source".
        /// </summary>
        private void PreValueSourceStorage_Created(
            object sender,
            FieldPreValueSourceEventArgs preValueSourceEventArgs)
            => _distributedCache.RefreshPreValueCache(preValueSourceEventArgs.FieldPreValueSource);

        private void PreValueSourceStorage_Saved(
            object sender,
            FieldPreValueSourceEventArgs preValueSourceEventArgs)
        {
            _distributedCache.RefreshPreValueCache(preValueSourceEventArgs.FieldPreValueSource);
            LogSavedAction(
                "Prevalue source",
                preValueSourceEventArgs.FieldPreValueSource.Name,
                preValueSourceEventArgs.FieldPreValueSource.Id);
        }

        private void PreValueSourceStorage_Deleted(
            object sender,
            FieldPreValueSourceEventArgs preValueSourceEventArgs)
        {
            _distributedCache.RemovePreValueCache(preValueSourceEventArgs.FieldPreValueSource);
            LogDeletedAction("Prevalue source",
                preValueSourceEventArgs.FieldPreValueSource.Name,
                preValueSourceEventArgs.FieldPreValueSource.Id);
        }

        /// <summary>
        /// Service-side prevalue source events update _formsDbDistributedCache, with the same
        /// logging as the storage side.
        /// </summary>
        private void PreValueSourceService_Created(
            object sender,
            FieldPreValueSourceEventArgs preValueSourceEventArgs)
            => _formsDbDistributedCache.RefreshPreValue(preValueSourceEventArgs.FieldPreValueSource);

        private void PreValueSourceService_Saved(
            object sender,
            FieldPreValueSourceEventArgs preValueSourceEventArgs)
        {
            _formsDbDistributedCache.RefreshPreValue(preValueSourceEventArgs.FieldPreValueSource);
            LogSavedAction(
                "Prevalue source",
                preValueSourceEventArgs.FieldPreValueSource.Name,
                preValueSourceEventArgs.FieldPreValueSource.Id);
        }

        private void PreValueSourceService_Deleted(
            object sender,
            FieldPreValueSourceEventArgs preValueSourceEventArgs)
        {
            _formsDbDistributedCache.RemovePreValue(preValueSourceEventArgs.FieldPreValueSource);
            LogDeletedAction(
                "Prevalue source",
                preValueSourceEventArgs.FieldPreValueSource.Name,
                preValueSourceEventArgs.FieldPreValueSource.Id);
        }

        /// <summary>
        /// These handlers keep the Forms Examine index in step with records on the "-ing" events,
        /// which are raised as the record operation is being carried out. Insert and update both go
        /// through AddOrUpdateInIndex, so either event leaves one current index entry for the
        /// record.
        /// </summary>
        private void RecordStorage_RecordDeleting(object sender, RecordEventArgs e) => _formsIndexPopulator.RemoveFromIndex(e.Record);
        private void RecordStorage_RecordUpdating(object sender, RecordEventArgs e) => _formsIndexPopulator.AddOrUpdateInIndex(e.Record);
        private void RecordStorage_RecordInserting(object sender, RecordEventArgs e) => _formsIndexPopulator.AddOrUpdateInIndex(e.Record);

        /// <summary>
        /// The order matters. If the migrations throw, the exception propagates and no events,
        /// indexes or handlers are set up for the rest of startup.
        /// </summary>
        public void Initialize()
        {
            ExecuteDatabaseUpgrades();

            // These two calls subscribe to static events. The handlers run later, each time server
            // variables are built or a dashboard model is sent.
            PopulateServerVariables();

            RemoveFormsPromoDashboard();

            // Indexes are registered before the record event handlers are attached, so index
            // updates from record events have an index to target.
            CreateAndRegisterExamineIndexes();

            InitializeCacheRefresherEvents();

            InitializeMemberEvents();

            InitializeFormCreationEvents();
        }

        /// <summary>
        /// Execute the Database upgrades - If the value of the configuration setting StoreUmbracoFormsInDb
        /// has changed a migration to migrate content to the new format will also occur.
        /// </summary>
        private void ExecuteDatabaseUpgrades()
        {
            var upgrader = new Upgrader(new FormsMigrationPlan());

            try
            {
                // The upgrader compares the migration state recorded through the key-value service
                // with FormsMigrationPlan and runs any migrations still pending, inside scopes
                // from _scopeProvider.
                upgrader.Execute(_scopeProvider, _migrationBuilder, _keyValueService, _logger);
            }
            catch (InvalidOperationException ex)
            {
                // The exception is wrapped only when both checks match: the message says the plan
                // cannot migrate from the stored state, and that state is one of the plan's
                // StoreUmbracoFormsInDb final migration ids. The original exception is kept as the
                // inner exception.
                if (IsMigrationFailureDueToUnsupportedState(ex) && UnsupportedMigrationStateIsFromFormsInDatabaseMigration(ex))
                {
                    throw new InvalidOperationException("The migration plan could not complete as it doesn't support " +
                                                        "migrating from the currently configured state (see inner exception). This has " +
                                                        "likely occurred following an upgrade causing the configuration setting 'StoreUmbracoFormsInDb' " +
                                                        "to be reverted to 'False`, having previously been set to 'True'. To resolve, " +
                                                        "please update the configured value back to 'True' and restart the website to allow " +
                                                        "the migration to run again.", ex);
                }
                // Any other InvalidOperationException is rethrown with its original stack trace.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool IsMigrationFailureDueToUnsupportedState(Exception ex)
            => ex.Message.ToLowerInvariant().Contains("does not support migrating from state");

        private bool UnsupportedMigrationStateIsFromFormsInDatabaseMigration(Exception ex)
            => FormsMigrationPlan.StoreUmbracoFormsInFinalMigrationIds.Any(x => ex.Message.ToLowerInvariant().Contains(x));

        // Pass through to the partner method
        private void RemoveFormsPromoDashboard() => EditorModelEventManager.SendingDashboardSlimModel += EditorModelEventManager_SendingDashboardModel;

        // Pass through to the partner method
        private void PopulateServerVariables() => ServerVariablesParser.Parsing += ServerVariablesParser_Parsing;

        /// <summary>
        /// Method to create the examine indexes defined by Umbraco Forms
        /// </summary>
        private void CreateAndRegisterExamineIndexes()
        {
            // Each index is unlocked before it is added to the Examine manager, so writes from the
            // record handlers are not blocked by a stale lock.
            foreach (var index in _formsIndexCreator.Create())
            {
                EnsureIndexIsUnlocked(index);
                _examineManager.AddIndex(index);
            }
        }

        private void EnsureIndexIsUnlocked(IIndex index)
        {
            // Only Lucene-backed indexes are checked. Any other IIndex implementation is
            // registered without a lock check.
            if (index is LuceneIndex luceneIndex)
            {
                Directory luceneDir = luceneIndex.GetLuceneDirectory();
                if (global::Lucene.Net.Index.IndexWriter.IsLocked(luceneDir))
                {
                    _logger.Info(
                        typeof(UmbracoFormsComponent),
                        "Forcing index {IndexerName} to be unlocked since it was left in a locked state",
                        luceneIndex.Name);
                    // IndexWriter.Unlock force-removes the write lock on the index directory. It
                    // is only called after IsLocked reports a lock, and each forced unlock is
                    // logged with the index name.
                    global::Lucene.Net.Index.IndexWriter.Unlock(luceneDir);
                }
            }
        }

        /// <summary>
        /// This method will be used to map the events to the Umbraco Forms events on start up
        /// </summary>
        private void InitializeCacheRefresherEvents()
        {
            _logger.Info(
                typeof(UmbracoFormsComposer),
                "Initializing Umbraco Forms Events to trigger Cache Refreshers");

            // Every += in this method has a matching -= in Terminate. Any new subscription added
            // here needs a matching removal there.
            _formStorage.Created += FormStorage_Created;
            _formStorage.Saved += FormStorage_Saved;
            _formStorage.Deleted += FormStorage_Deleted;
            // The Deleting handlers remove related workflows before the delete finishes. The
            // Deleted handlers then clear the cache and log.
            _formStorage.Deleting += FormStorage_Deleting;

            _formService.Created += FormService_Created;
            _formService.Saved += FormService_Saved;
            _formService.Deleted += FormService_Deleted;
            _formService.Deleting += FormService_Deleting;

            _workflowStorage.Created += WorkflowStorage_Created;
            _workflowStorage.Saved += WorkflowStorage_Saved;
            _workflowStorage.Deleted += WorkflowStorage_Deleted;

            _workflowServices.Created += WorkflowService_Created;
            _workflowServices.Saved += WorkflowService_Saved;
            _workflowServices.Deleted += WorkflowService_Deleted;

            _dataSourceStorage.Created += DataSourceStorage_Created;
            _dataSourceStorage.Saved += DataSourceStorage_Saved;
            _dataSourceStorage.Deleted += DataSourceStorage_Deleted;

            _dataSourceService.Created += DataSourceService_Created;
            _dataSourceService.Saved += DataSourceService_Saved;
            _dataSourceService.Deleted += DataSourceService_Deleted;

            _prevalueSourceStorage.Created += PreValueSourceStorage_Created;
            _prevalueSourceStorage.Saved += PreValueSourceStorage_Saved;
            _prevalueSourceStorage.Deleted += PreValueSourceStorage_Deleted;

            _prevalueSourceService.Created += PreValueSourceService_Created;
            _prevalueSourceService.Saved += PreValueSourceService_Saved;
            _prevalueSourceService.Deleted += PreValueSourceService_Deleted;

            // Record events only update the Examine index. They do not touch any cache.
            _recordStorage.RecordInserting += RecordStorage_RecordInserting;
            _recordStorage.RecordUpdating += RecordStorage_RecordUpdating;
            _recordStorage.RecordDeleting += RecordStorage_RecordDeleting;
        }

        /// <summary>
        /// MemberService.Saved is static, so this subscription lasts for the application's lifetime
        /// until Terminate removes it.
        /// </summary>
        private void InitializeMemberEvents() => MemberService.Saved += MemberService_Saved;

        /// <summary>
        /// Clears the cached data of each saved member
        /// </summary>
        private void MemberService_Saved(IMemberService sender, SaveEventArgs<IMember> e)
        {
            //Go through each member that got's updated
            e.SavedEntities.ToList().ForEach(
                x => _appCaches.RuntimeCache.ClearByKey(CacheKeys.GetMemberCacheKey(x.Id))
            );
        }

        /// <summary>
        /// Map the needed events into the Umbraco Forms life cycle
        /// </summary>
        private void InitializeFormCreationEvents()
        {
            // Created on both the storage and the service side also gets a permissions handler. It
            // is added after the cache handler from InitializeCacheRefresherEvents, so a new form
            // has two Created subscribers on each side.
            _formStorage.Created += SetPermissionsForNewForm;
            _formService.Created += SetPermissionsForNewForm;
        }

        /// <summary>
        /// Passes the new form's Id and the current back-office user to FormServiceSecurityHelper,
        /// which sets up the user and user-group security records for that form. UmbracoContext is
        /// read without a null check, so this needs an active Umbraco context.
        /// </summary>
        private void SetPermissionsForNewForm(object sender, FormEventArgs formEventArgs)
        => FormServiceSecurityHelper.SetPermissionsForNewForm(
            formEventArgs.Form.Id,
            _umbracoContextAccessor.UmbracoContext.Security.CurrentUser,
            _userService,
            _userFormSecurityStorage,
            _userGroupFormSecurityStorage);

        private void LogSavedAction(string type, string name, Guid id)
        {
            var currentUser = _umbracoContextAccessor.UmbracoContext.Security.CurrentUser;
            // The type label is joined to a fixed message template. For a folder it reads "Folder
            // {FormName} with Id {FormId} saved by...", so the FormName placeholder also holds
            // folder, data source and prevalue source names. Without a logged-in user, UserId is
            // logged as null.
            _logger.Info(typeof(UmbracoFormsComponent), type + " {FormName} with Id {FormId} saved by user with Id {UserId}.", name, id, currentUser?.Id);
        }

        private void LogDeletedAction(string type, string name, Guid id)
        {
            var currentUser = _umbracoContextAccessor.UmbracoContext.Security.CurrentUser;
            // Same template as LogSavedAction but with "deleted". The user Id comes from the
            // current request's back-office user and is null when there is none.
            _logger.Info(typeof(UmbracoFormsComponent), type + " {FormName} with Id {FormId} deleted by user with Id {UserId}.", name, id, currentUser?.Id);
        }

        /// <summary>
        /// Unsubscribe the activated Umbraco Forms events to prevent memory leaks
        /// </summary>
        public void Terminate()
        {
            // Each line undoes one subscription from InitializeCacheRefresherEvents,
            // InitializeMemberEvents or InitializeFormCreationEvents. Removing a handler that was
            // never added has no effect, so Terminate does not fail if Initialize stopped early.
            _formStorage.Created -= FormStorage_Created;
            _formStorage.Saved -= FormStorage_Saved;
            _formStorage.Deleted -= FormStorage_Deleted;
            _formStorage.Deleting -= FormStorage_Deleting;

            _formService.Created -= FormService_Created;
            _formService.Saved -= FormService_Saved;
            _formService.Deleted -= FormService_Deleted;
            _formService.Deleting -= FormService_Deleting;

            _workflowStorage.Created -= WorkflowStorage_Created;
            _workflowStorage.Saved -= WorkflowStorage_Saved;
            _workflowStorage.Deleted -= WorkflowStorage_Deleted;

            _workflowServices.Created -= WorkflowService_Created;
            _workflowServices.Saved -= WorkflowService_Saved;
            _workflowServices.Deleted -= WorkflowService_Deleted;

            _dataSourceStorage.Created -= DataSourceStorage_Created;
            _dataSourceStorage.Saved -= DataSourceStorage_Saved;
            _dataSourceStorage.Deleted -= DataSourceStorage_Deleted;

            _dataSourceService.Created -= DataSourceService_Created;
            _dataSourceService.Saved -= DataSourceService_Saved;
            _dataSourceService.Deleted -= DataSourceService_Deleted;

            _prevalueSourceStorage.Created -= PreValueSourceStorage_Created;
            _prevalueSourceStorage.Saved -= PreValueSourceStorage_Saved;
            _prevalueSourceStorage.Deleted -= PreValueSourceStorage_Deleted;

            _prevalueSourceService.Created -= PreValueSourceService_Created;
            _prevalueSourceService.Saved -= PreValueSourceService_Saved;
            _prevalueSourceService.Deleted -= PreValueSourceService_Deleted;

            _recordStorage.RecordInserting -= RecordStorage_RecordInserting;
            _recordStorage.RecordUpdating -= RecordStorage_RecordUpdating;
            _recordStorage.RecordDeleting -= RecordStorage_RecordDeleting;

            // The static member event must be unsubscribed explicitly, because the static event
            // holds a reference to this component.
            MemberService.Saved -= MemberService_Saved;

            // These remove the second Created handler that InitializeFormCreationEvents added on
            // each form source.
            _formStorage.Created -= SetPermissionsForNewForm;
            _formService.Created -= SetPermissionsForNewForm;
        }
    }
}
