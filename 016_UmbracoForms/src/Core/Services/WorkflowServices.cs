/*
 * Stores workflows against a form and runs the active workflows for a form state on a submitted
 * record. Inserts set the workflow's form id, map it to an entity and save it inside a scope, with
 * Creating and Created events around the save. ExecuteWorkflows picks the active workflows for the
 * state in sort order, may skip them in edit mode according to configuration, and runs them either
 * inline or on the thread pool. Each run holds a lock, fills provider properties from the workflow
 * settings, raises an event per outcome, restores the record's fields and deletes the stored
 * record when the state is Deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Umbraco.Core.Cache;
using Umbraco.Core.Events;
using Umbraco.Core.Logging;
using Umbraco.Core.Scoping;
using Umbraco.Forms.Core.Data.Helpers;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Extensions;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Persistence.Dtos;
using Umbraco.Forms.Core.Persistence.Repositories;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core.Services
{
    internal class WorkflowServices : BaseService<WorkflowEventArgs, IWorkflowRepository, IWorkflow, IWorkflowEntity>, IWorkflowServices
    {
        private readonly IFormService _formService;
        private readonly ILogger _logger;
        private readonly IProfilingLogger _profilingLogger;
        private readonly IRecordStorage _recordStorage;
        private readonly IPageService _pageService;
        private readonly WorkflowCollection _workflowCollection;
        /// <summary>
        /// Held for the whole of each ExecuteWorkflows run, so that two runs on this service,
        /// including ones queued to the thread pool, never interleave.
        /// </summary>
        private readonly object _workflowLock = new object();
        /// <summary>
        /// Supplies the IgnoreWorkFlowsOnEdit and ExecuteWorkflowAsync settings read below.
        /// </summary>
        private readonly IFacadeConfiguration _configuration;

        public WorkflowServices(
            Helpers.IUmbracoMapper mapper,
            IScopeProvider scopeProvider,
            IAppPolicyCache appCache,
            IWorkflowRepository workflowRepository,
            IFormService formService,
            ILogger logger,
            IProfilingLogger profilingLogger,
            IRecordStorage recordStorage,
            IPageService pageService,
            WorkflowCollection workflowCollection,
            IFacadeConfiguration configuration)
            : base(mapper, scopeProvider, appCache, workflowRepository, "Forms.Workflow.")
        {
            _formService = formService;
            _workflowCollection = workflowCollection;
            _logger = logger;
            _profilingLogger = profilingLogger;
            _pageService = pageService;
            _recordStorage = recordStorage;
            _configuration = configuration;
        }

        /// <summary>
        /// Raised through the scope's event dispatcher during ExecuteWorkflows, once per workflow,
        /// according to how that workflow ended.
        /// </summary>
        public event EventHandler<WorkflowEventArgs> WorkflowStarted;
        public event EventHandler<WorkflowEventArgs> WorkflowFailed;
        public event EventHandler<WorkflowEventArgs> WorkflowCancelled;
        public event EventHandler<WorkflowEventArgs> WorkflowCompleted;
        public event EventHandler<WorkflowEventArgs> WorkflowNotConfigured;

        /// <summary>
        /// Workflows flagged Deleted are skipped, but the whole input sequence, deleted ones
        /// included, is returned. ToList runs the filter before any insert, and each insert opens
        /// and completes its own scope.
        /// </summary>
        public IEnumerable<IWorkflow> Insert(Form form, IEnumerable<IWorkflow> workflows)
        {
            if (form == null) { throw new ArgumentNullException("form"); }
            if (workflows == null) { throw new ArgumentNullException("workflows"); }

            workflows.Where(q => q.Deleted == false).ToList().ForEach(workflow => Insert(form, workflow));

            return workflows;
        }

        public IWorkflow Insert(Form form, IWorkflow workflow) {
            if (form == null) { throw new ArgumentNullException("form"); }
            if (workflow == null) { throw new ArgumentNullException("workflow"); }

            return Insert(form.Id, workflow);
        }

        /// <summary>
        /// The Creating event is dispatched before Form is overwritten with formId, so handlers see
        /// the workflow's previous form id. If Save throws, Complete is not reached and the scope
        /// is disposed uncompleted.
        /// </summary>
        private IWorkflow Insert(Guid formId, IWorkflow workflow) {
            if (workflow == null) { throw new ArgumentNullException("workflow"); }

            using (var scope = ScopeProvider.CreateScope()) {
                Dispatch(scope, OnCreating(new WorkflowEventArgs(workflow)), workflow, null, "Creating");

                workflow.Form = formId;

                var mapped = Mapper.Map<IWorkflowEntity>(workflow);

                Save(mapped, workflow);

                Dispatch(scope, OnCreated(new WorkflowEventArgs(workflow)), workflow, null, "Created");

                scope.Complete();
            }

            return workflow;
        }

        public List<IWorkflow> Get(Form form)
        {
            // The repository cache is bypassed with cache mode None, so each call reads the
            // workflows afresh.
            using (var scope = ScopeProvider.CreateScope(isolationLevel: IsolationLevel.Unspecified, cacheMode: RepositoryCacheMode.None))
            {
                var enumerable = Repository.GetFor(form);
                scope.Complete();

                return Mapper.MapEnumerable<IWorkflowEntity, IWorkflow>(enumerable).ToList();
            }
        }

        /// <summary>
        /// Keeps only active workflows whose ExecutesOn equals the state, ordered ascending by
        /// SortOrder; sort orders 2, 0, 1 run as 0, 1, 2.
        /// </summary>
        public List<IWorkflow> GetActiveWorkFlows(Form form, FormState state) => Get(form).Where(p => p.Active && p.ExecutesOn == state).OrderBy(x => x.SortOrder).ToList();

        /// <summary>
        /// Deletes each of the form's workflows one by one through the base Delete, by workflow id.
        /// </summary>
        public void Delete(Form form) => Get(form).ToList().ForEach(p => Delete(p.Id));

        public WorkflowType GetWorkflowType(Guid workflowTypeId)
        {
            var provider = _workflowCollection[workflowTypeId];
            return provider;
        }

        /// <summary>
        /// The setting is lower-cased: empty or "false" gives false, "true" gives true, and any
        /// other value is a comma-separated list of form names. For "contact,newsletter" a form
        /// named "Contact" matches; entries are not trimmed, so "contact, newsletter" does not
        /// match "newsletter".
        /// </summary>
        private bool FormIgnoresWorkflows(Form form)
        {
            var setting = _configuration.GetSetting("IgnoreWorkFlowsOnEdit").ToLower();
            if (string.IsNullOrEmpty(setting))
            {
                return false;
            }

            if (setting == "false")
            {
                return false;
            }
            
            if (setting == "true")
            {
                return true;
            }
            
            var forms = setting.Split(new char[] { ',' });

            return forms.Contains(form.Name.ToLower());
        }

        /// <summary>
        /// Same rules as FormIgnoresWorkflows; despite the variable name, list entries are compared
        /// with the lower-cased form name, not its id.
        /// </summary>
        private bool FormExecuteWorkflowAsync(Form form)
        {
            var setting = _configuration.GetSetting("ExecuteWorkflowAsync").ToLower();
            if (string.IsNullOrEmpty(setting))
            {
                return false;
            }

            if (setting == "false")
            {
                return false;
            }

            if (setting == "true")
            {
                return true;
            }

            var formIds = setting.Split(new char[] { ',' });

            return formIds.Contains(form.Name.ToLower());
        }

        /// <summary>
        /// Assigns a new dictionary to RecordFields rather than removing from the old one, so the
        /// original dictionary stays intact and ExecuteWorkflows can put it back through its saved
        /// reference. The same record instance is returned.
        /// </summary>
        private Record ExcludeFieldsFromRecord(IEnumerable<Guid> fields, Record record)
        {
            var fieldsToExclude = record.RecordFields.Where(r => fields.Contains(r.Key));
            record.RecordFields = record.RecordFields.Except(fieldsToExclude).ToDictionary(x => x.Key, y => y.Value);
            return record;
        }

        /// <summary>
        /// The ignore setting is only consulted in edit mode; outside edit mode the active
        /// workflows always run.
        /// </summary>
        public void ExecuteWorkflows(Record record, Form form, FormState state, bool editMode)
        {
            bool ignoreWorkFlows = false;
            if (editMode)
            {
                ignoreWorkFlows = FormIgnoresWorkflows(form);
            }

            if (!ignoreWorkFlows)
            {
                var workflows = GetActiveWorkFlows(form, state);
                var args = new RecordEventArgs(state, form, record);

                // On the async path this call returns at once and the workflows run later on a
                // pool thread with the same record and arguments.
                if (FormExecuteWorkflowAsync(form))
                    ExecuteWorkflowsAsync(workflows, args);
                else
                    ExecuteWorkflows(workflows, args);
            }
        }

        /// <summary>
        /// The lambda captures the list and arguments; nothing reports back to the caller when the
        /// queued run finishes.
        /// </summary>
        public void ExecuteWorkflowsAsync(List<IWorkflow> workflows, RecordEventArgs e) => ThreadPool.QueueUserWorkItem(state => ExecuteWorkflows(workflows, e));

        public void ExecuteWorkflows(List<IWorkflow> workflows, RecordEventArgs e)
        {
            // One scope spans all workflows in the run, so every event goes through scope.Events
            // and the scope is completed only after the loop and any record deletion.
            using (var scope = ScopeProvider.CreateScope())
            {
                lock (this._workflowLock)
                {
                    Record record = null;
                    // The original field dictionary, captured once, is put back before each
                    // workflow and again after the loop, so fields excluded for one workflow are
                    // still there for the next.
                    var recordFields = e.Record?.RecordFields;

                    foreach (var workflow in workflows)
                    {
                        using (_profilingLogger.DebugDuration<WorkflowService>(string.Format("Executing {0} workflow '{1}' with id '{2}' for the form '{3}' with id '{4}'", Enum.GetName(typeof(FormState), e.State), workflow.Name, workflow.Id, e.Form.Name, e.Form.Id)))
                        {
                            record = e.Record;

                            if (record != null)
                            {
                                record.RecordFields = recordFields;
                                var provider = this.GetWorkflowType(workflow.WorkflowTypeId);

                                // The form is reloaded by the record's form id rather than taken
                                // from e.Form; it drives both sensitive-field exclusion and
                                // placeholder parsing.
                                Form form = _formService.Get(record.Form);

                                // Sensitive fields are removed for this workflow only; the full
                                // field set is put back for later workflows and the caller.
                                if (workflow.ExcludeSensitiveData())
                                {
                                    var fieldsToExclude = form.AllFields.Where(p => p.ContainsSensitiveData).Select(q => q.Id);
                                    record = ExcludeFieldsFromRecord(fieldsToExclude, record);
                                }

                                var pageElements = _pageService.GetPageElements(record.UmbracoPageId);

                                // Each settings key names a property on the provider, set by
                                // reflection to the setting value with placeholders filled from
                                // record, form and page elements. These calls sit outside the try
                                // below, so a failure here is not turned into a WorkflowFailed
                                // event and propagates out of the loop.
                                foreach (var setting in workflow.Settings.Keys)
                                {
                                    var parsedValue = StringHelper.ParsePlaceHolders(workflow.Settings[setting], record, form, pageElements);
                                    provider.GetType().InvokeMember(setting, System.Reflection.BindingFlags.SetProperty, null, provider, new object[] { parsedValue });
                                    _logger.Debug<WorkflowServices>("Set {Property} to {Value} for workflow {WorkflowId}", setting, parsedValue, workflow.Id);
                                }

                                try
                                {
                                    scope.Events.Dispatch(WorkflowStarted, this, new WorkflowEventArgs(workflow), nameof(WorkflowStarted));
                                    
                                    var status = provider.ExecuteWorkflow(record, e, workflow);

                                    // A status not listed here dispatches no outcome event.
                                    switch (status)
                                    {
                                        case WorkflowExecutionStatus.Failed:
                                            scope.Events.Dispatch(WorkflowFailed, this, new WorkflowEventArgs(workflow), nameof(WorkflowFailed));
                                            break;
                                        case WorkflowExecutionStatus.NotConfigured:
                                            scope.Events.Dispatch(WorkflowNotConfigured, this, new WorkflowEventArgs(workflow), nameof(WorkflowNotConfigured));
                                            break;
                                        case WorkflowExecutionStatus.Cancelled:
                                            scope.Events.Dispatch(WorkflowCancelled, this, new WorkflowEventArgs(workflow), nameof(WorkflowCancelled));
                                            break;
                                        case WorkflowExecutionStatus.Completed:
                                            scope.Events.Dispatch(WorkflowCompleted, this, new WorkflowEventArgs(workflow), nameof(WorkflowCompleted));
                                            break;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // The exception is logged and WorkflowFailed is dispatched
                                    // under the name ExWorkflowFailed; the loop then goes on to
                                    // the next workflow.
                                    _logger.Error<WorkflowService>(ex, "Form workflow {WorkflowName} failed on {FormState} of Record with Unique ID {RecordId} from the Form named {FormName} with Unique ID {FormId}", workflow.Name, Enum.GetName(typeof(FormState), e.State), record.UniqueId, e.Form.Name, e.Form.Id);

                                    scope.Events.Dispatch(WorkflowFailed, this, new WorkflowEventArgs(workflow), "ExWorkflowFailed");
                                }
                            }
                            else
                            {
                                // With no record, no provider runs and every workflow is reported
                                // as cancelled.
                                scope.Events.Dispatch(WorkflowCancelled, this, new WorkflowEventArgs(workflow), "NoRecordWorkflowCancelled");
                            }
                        }
                    }

                    if (e.Record != null)
                    {
                        e.Record.RecordFields = recordFields;
                    }

                    // For the Deleted state the stored record is reloaded and deleted only after
                    // all workflows have run on it.
                    if (e.State == FormState.Deleted)
                    {
                        record = _recordStorage.GetRecord(e.Record.Id, e.Form);
                        if (record != null)
                        {
                            _recordStorage.DeleteRecord(record, e.Form);
                        }
                    }
                    // Reached only when nothing escaped the loop or the deletion.
                    scope.Complete();
                }
            }
        }
    }
}
