/*
 * Runs, for one record and state, each workflow the storage returns as active. Placeholders in
 * each workflow's settings are filled in before the settings are loaded into its type and the type
 * is executed.
 */
using System;
using System.Linq;
using System.Web;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Services
{
    /// <summary>Runs a form's active workflows for a state, by SortOrder, with placeholders in their settings parsed.</summary>
    public class WorkflowService : IDisposable
    {
        private readonly WorkflowStorage _workflowStorage;

        public WorkflowService() : this(new RecordStorage(), new WorkflowStorage()) { }

        public WorkflowService(RecordStorage recordStorage, WorkflowStorage workflowStorage)
        {
            _workflowStorage = workflowStorage;
        }

        public void ExecuteWorkflows(Record record, Form form, FormState state)
        {
            foreach (var workflow in _workflowStorage.GetActiveWorkFlows(form, state))
            {
                // Each workflow runs in its own try block, so a throwing workflow is logged and
                // the rest still run.
                try
                {
                    var type = workflow.Type;
                    // A workflow whose type id matches no provider is logged and skipped.
                    if (type == null)
                    {
                        Umbraco.Forms.Data.LogHelper.Error("Workflow '" + workflow.Name + "' has an unknown type " + workflow.WorkflowTypeId);
                        continue;
                    }
                    // Keys are copied with ToList because the loop writes back into the same
                    // dictionary, and the parsed texts replace the settings on that workflow
                    // instance.
                    foreach (var key in workflow.Settings.Keys.ToList())
                        workflow.Settings[key] = StringHelper.ParsePlaceHolders(HttpContext.Current, record, workflow.Settings[key]);
                    type.LoadSettings(workflow);
                    var status = type.Execute(record, new RecordEventArgs(record, form, state));
                    // A Failed status is only logged and does not stop the loop.
                    if (status == WorkflowExecutionStatus.Failed)
                        Umbraco.Forms.Data.LogHelper.Error("Workflow '" + workflow.Name + "' failed for record " + record.Id);
                }
                catch (Exception ex)
                {
                    Umbraco.Core.Logging.LogHelper.Error<WorkflowService>("Workflow '" + workflow.Name + "' failed for record " + record.Id, ex);
                }
            }
        }

        public void Dispose() { }
    }
}
