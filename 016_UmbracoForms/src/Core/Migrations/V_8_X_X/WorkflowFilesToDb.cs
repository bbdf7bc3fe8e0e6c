/*
 * Overwrites workflows already held by the workflow service with the versions read from workflow
 * storage. The service copy must exist first, as FormFilesToDb ensures; the stored version takes
 * that copy's form link before it is saved.
 */
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Migrations.V_8_X_X
{
    internal class WorkflowFilesToDb
    {
        private readonly IWorkflowServices _workflowServices;
        private readonly IWorkflowStorage _workflowStorage;

        public WorkflowFilesToDb(IWorkflowServices workflowService, IWorkflowStorage workflowStorage)
        {
            _workflowServices = workflowService;
            _workflowStorage = workflowStorage;
        }
        public System.Collections.Generic.IEnumerable<IWorkflow> Migrate()
        {
            var workflows = _workflowStorage.GetAllWorkFlows();
            foreach (var w in workflows)
            {
                var workflow = _workflowServices.Get(w.Id);
                // Stored workflows that no form references were never inserted, so they are
                // skipped.
                if (workflow == null)
                {
                    continue;
                }
                // A null name is replaced with an empty name, the same value the placeholders were
                // given.
                if(w.Name == null)
                {
                    w.Name = "";
                }
                w.Form = workflow.Form;
                _workflowServices.Update(w);
            }
             return workflows;
        }
    }
}
