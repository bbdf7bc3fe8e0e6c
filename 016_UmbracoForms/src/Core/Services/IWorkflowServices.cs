using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Persistence.Dtos;

namespace Umbraco.Forms.Core.Services
{
    /// <summary>
    /// Defines the WorkflowServices, which is an abstraction for dealing with workflows
    /// </summary>
    public interface IWorkflowServices : IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>
    {
        /// <summary>
        /// Occurs when [workflow started]
        /// </summary>
        event EventHandler<WorkflowEventArgs> WorkflowStarted;

        /// <summary>
        /// Occurs when [workflow failed]
        /// </summary>
        event EventHandler<WorkflowEventArgs> WorkflowFailed;

        /// <summary>
        /// Occurs when [workflow cancelled]
        /// </summary>
        event EventHandler<WorkflowEventArgs> WorkflowCancelled;

        /// <summary>
        /// Occurs when [workflow completed]
        /// </summary>
        event EventHandler<WorkflowEventArgs> WorkflowCompleted;

        /// <summary>
        /// Occurs when [workflow not configured]
        /// </summary>
        event EventHandler<WorkflowEventArgs> WorkflowNotConfigured;

        /// <summary>
        /// Attaches the workflow to the given form as it is inserted.
        /// </summary>
        IWorkflow Insert(Form form, IWorkflow workflow);
        IEnumerable<IWorkflow> Insert(Form form, IEnumerable<IWorkflow> workflow);

        List<IWorkflow> Get(Form form);

        /// <summary>
        /// Only active workflows for the form whose trigger matches the given state.
        /// </summary>
        List<IWorkflow> GetActiveWorkFlows(Form form, FormState state);

        WorkflowType GetWorkflowType(Guid workflowTypeId);

        /// <summary>
        /// Removes all workflows belonging to the form.
        /// </summary>
        void Delete(Form form);


        /// <summary>
        /// Runs the form's active workflows for the state. editMode shows that the record is being
        /// edited rather than newly submitted.
        /// </summary>
        void ExecuteWorkflows(Record record, Form form, FormState state, bool editMode);

        /// <summary>
        /// Same workflows as the synchronous overload, but the call is not meant to wait for them
        /// to finish.
        /// </summary>
        void ExecuteWorkflowsAsync(List<IWorkflow> workflows, RecordEventArgs e);
        void ExecuteWorkflows(List<IWorkflow> workflows, RecordEventArgs e);
    }
}
