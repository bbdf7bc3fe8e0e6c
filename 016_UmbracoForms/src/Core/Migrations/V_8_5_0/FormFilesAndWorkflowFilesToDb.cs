/*
 * Copies forms, and the workflows they use, from storage into the database. Forms are inserted
 * first while their workflow ids are gathered into a set. Then all stored workflows are read, and
 * only those referenced by at least one form are inserted, so workflows that no form uses are not
 * copied. Nothing is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Services;
using Umbraco.Core.Logging;

namespace Umbraco.Forms.Core.Migrations.V_8_5_0
{
    internal class FormFilesAndWorkflowFilesToDb
    {
        private readonly IFormService _formService;
        private readonly IFormStorage _formStorage;
        private readonly IWorkflowServices _workflowServices;
        private readonly IWorkflowStorage _workflowStorage;
        private readonly ILogger _logger;

        public FormFilesAndWorkflowFilesToDb(IFormService formService, IFormStorage formStorage, IWorkflowServices workflowServices, IWorkflowStorage workflowStorage,  ILogger logger)
        {
            _formService = formService;
            _formStorage = formStorage;
            _workflowServices = workflowServices;
            _workflowStorage = workflowStorage;
            _logger = logger;
        }

        public void Migrate()
        {
            var forms = _formStorage.GetForms("").ToList();
            // A set, so a workflow shared by several forms is inserted only once; for example,
            // forms A and B that both list workflow W add W a single time.
            var formWorkflows = new HashSet<Guid>();
            // Datasbase persistence for forms and workflows
            foreach (var form in forms)
            {
                _logger.Debug<FormFilesAndWorkflowFilesToDb>(
                    "Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "form", form.Name,
                    form.Id);
                _formService.Insert(form);
                foreach (var workflowId in form.WorkflowIds)
                {
                    formWorkflows.Add(workflowId);
                }
            }

            var workflows = _workflowStorage.GetAllWorkFlows().ToList();
            foreach (var workflow in workflows.Where(workflow => formWorkflows.Contains(workflow.Id)))
            {
                // A workflow with no name gets an empty string, so both the log entry and the
                // insert receive a non-null name.
                if (workflow.Name == null)
                {
                    workflow.Name = string.Empty;
                }

                _logger.Debug<FormFilesAndWorkflowFilesToDb>(
                    "Migrating {FormEntity} {FormEntityName} - {FormEntityId} to the database", "workflow",
                    workflow.Name, workflow.Id);
                _workflowServices.Insert(workflow);
            }
        }
    }
}
