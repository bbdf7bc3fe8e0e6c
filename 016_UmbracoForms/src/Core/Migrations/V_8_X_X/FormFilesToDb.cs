/*
 * Copies each form returned by form storage into the form service. It then registers one
 * placeholder workflow for every workflow id the form lists, and returns the storage result.
 */
using System.Linq;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Migrations.V_8_X_X
{
    internal class FormFilesToDb
    {
        private readonly IFormService _formService;
        private readonly IFormStorage _formStorage;
        private readonly IWorkflowServices _workflowServices;

        public FormFilesToDb(IFormService formService, IFormStorage formStorage, IWorkflowServices workflowServices)
        {
            _formService = formService;
            _formStorage = formStorage;
            _workflowServices = workflowServices;
        }
        public System.Collections.Generic.IEnumerable<Form> Migrate()
        {
            var forms = _formStorage.GetForms("");
            // ToList takes a snapshot of the forms before the loop inserts each one into the
            // service.
            foreach (var f in forms.ToList())
            {
                _formService.Insert(f);
                // Each placeholder has only its id and an empty name. This is enough for
                // WorkflowFilesToDb to find it by id and update it.
                var workflows = f.WorkflowIds.Select(id => new Models.Workflow { Id = id, Name = "" });
                _workflowServices.Insert(f, workflows);
            }
             return forms;
        }
    }
}
