using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Data.Storage
{
    /// <summary>
    /// Proxy class for working with the Storage directly.
    /// This class allows old users of the file storage API to keep working.
    /// This class is deprecated and will be removed in future versions.
    /// The new <see cref="WorkflowStorageService"/> class, stores workflow in the database
    /// </summary>
    internal class WorkflowStorageProxy : IWorkflowStorage
    {
        /// <summary>
        /// Every working member forwards to this service, and none of them touches the file system.
        /// Calls that need the generic Insert, Get, Update or Delete cast it to
        /// IBaseService&lt;WorkflowEventArgs, IWorkflow, IWorkflowEntity&gt;. The injected service
        /// must therefore implement that interface, or those calls throw InvalidCastException. The
        /// string id overloads parse the id with new Guid(id), which throws on null or badly formed
        /// text instead of returning null. The id, directory and path arguments of the save methods
        /// are ignored. The obsolete events are never raised here.
        /// </summary>
        private readonly IWorkflowServices _workflowService;

        /// <summary>
        /// Creates a new instance of the WorkflowStorageProxy class.
        /// </summary>
        /// <param name="workflowService">The workflowservice</param>
        public WorkflowStorageProxy(IWorkflowServices workflowService) => _workflowService = workflowService;


        /// <summary>
        /// Raises the workflow <see cref="Creating"/> event
        /// </summary>
        [Obsolete("Use WorkflowStorageService Creating", true)]
        public event EventHandler<WorkflowEventArgs> Creating;

        /// <summary>
        /// Raises the workflow <see cref="Created"/> event
        /// </summary>
        [Obsolete("Use WorkflowStorageService Created", true)]
        public event EventHandler<WorkflowEventArgs> Created;

        /// <summary>
        /// Raises the workflow <see cref="Saving"/> event
        /// </summary>
        [Obsolete("Use WorkflowStorageService Saving", true)]
        public event EventHandler<WorkflowEventArgs> Saving;

        /// <summary>
        /// Raises the workflow <see cref="Saved"/> event
        /// </summary>
        [Obsolete("Use WorkflowStorageService Saved", true)]
        public event EventHandler<WorkflowEventArgs> Saved;

        /// <summary>
        /// Raises the workflow <see cref="Deleting"/> event
        /// </summary>
        [Obsolete("Use WorkflowStorageService Deleting", true)]
        public event EventHandler<WorkflowEventArgs> Deleting;

        /// <summary>
        /// Raises the workflow <see cref="Deleted"/> event
        /// </summary>
        [Obsolete("Use WorkflowStorageService Deleted", true)]
        public event EventHandler<WorkflowEventArgs> Deleted;

        /// <summary>
        /// The base directory for all the files/folders
        /// </summary>
        [Obsolete("This is deprecated", true)]
		[ExcludeFromCodeCoverage] // Do not need testing, as it is obsolete
        public string Folder => throw new NotImplementedException();

        #region -- FORM WORKFLOW

        /// <summary>
        /// Insert workflow for the selected form
        /// </summary>
        /// <param name="form">The form to insert to</param>
        /// <param name="workflows">The workflows to insert on the form</param>
        /// <returns>The inserted workflows</returns>
        [Obsolete("Use WorkflowService Insert(Form form,IEnumerable<IWorkflow> workflow)")]
        public IEnumerable<IWorkflow> InsertWorkflow(Form form, IEnumerable<IWorkflow> workflows) => _workflowService.Insert(form, workflows);

        /// <summary>
        /// Insert a workflow in an existing form
        /// </summary>
        /// <param name="form">The form to insert the workflow in</param>
        /// <param name="workflow">The workflow to insert</param>
        /// <returns>The saved workflow</returns>
        [Obsolete("Use WorkflowService Insert(Form form,IWorkflow workflow)")]
        public IWorkflow InsertWorkflow(Form form, IWorkflow workflow) => _workflowService.Insert(form, workflow);

        /// <summary>
        /// Saves a workflow to the store
        /// </summary>
        /// <param name="workflow">The workflow to insert</param>
        /// <param name="id">The ID instance of the record</param>
        /// <param name="directory">The directory (not used)</param>
        [Obsolete("Use WorkflowService Insert(IWorkflow workflow)")]
        public void SaveToFile(IWorkflow workflow, Guid id, string directory = "") => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Insert(workflow);

        /// <summary>
        /// Saves a workflow to the store
        /// </summary>
        /// <param name="workflow">The workflow to insert</param>
        /// <param name="id">The ID instance of the record</param>
        /// <param name="directory">The directory (not used)</param>
        [Obsolete("Use WorkflowService Insert(IWorkflow workflow)")]
        public void SaveToFile(IWorkflow workflow, string id, string directory = "") => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Insert(workflow);

        /// <summary>
        /// Saves a workflow to the store
        /// </summary>
        /// <param name="workflow">The workflow to insert</param>
        /// <param name="id">The ID instance of the record</param>
        /// <param name="path">The path (not used)</param>
        [Obsolete("Use WorkflowService Insert(IWorkflow workflow)")]
        public void SaveToSpecificPath(IWorkflow workflow, string id, string path) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Insert(workflow);

        /// <summary>
        /// Gets all the workflows in the store
        /// </summary>
        /// <returns>All workflows</returns>
        [Obsolete("Use WorkflowService Get()")]
        public IEnumerable<IWorkflow> GetAll() => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Get();

        /// <summary>
        /// Gets all the workflows in the store
        /// </summary>
        /// <returns>All workflows</returns>
        [Obsolete("Use WorkflowService Get()")]
        public IEnumerable<IWorkflow> GetAllWorkFlows() => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Get();

        /// <summary>
        /// Gets a workflow from the store
        /// </summary>
        /// <param name="id">The workflow ID</param>
        /// <returns>The workflow from the store. If the workflow is not found it returns null</returns>
        [Obsolete("Use WorkflowService Get(Guid id)")]
        public IWorkflow GetFromFile(Guid id) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Get(id);

        /// <summary>
        /// Gets a workflow from the store
        /// </summary>
        /// <param name="id">The workflow ID</param>
        /// <returns>The workflow from the store. If the workflow is not found it returns null</returns>
        [Obsolete("Use WorkflowService Get(Guid id)")]
        public IWorkflow GetFromFile(string id) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Get(new Guid(id));

        /// <summary>
        /// Gets a workflow from the store
        /// </summary>
        /// <param name="id">Workflow ID</param>
        /// <returns>The workflow from the store, otherwise null</returns>
        [Obsolete("Use WorkflowService Get(Guid id)")]
        public IWorkflow GetWorkflow(Guid id) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Get(id);

        /// <summary>
        /// Gets all active workflows
        /// </summary>
        /// <param name="form">The relevant form</param>
        /// <param name="state">The relevant state - Submit or approve?</param>
        /// <returns>Workflow settings</returns>
        [Obsolete("Use WorkflowServiceGet(Form form,FormState state)")]
        public List<IWorkflow> GetActiveWorkFlows(Form form, FormState state) => _workflowService.GetActiveWorkFlows(form, state);

        /// <summary>
        /// Gets all workflows by Form
        /// </summary>
        /// <param name="form">Form</param>
        /// <returns>List of workflow settings</returns>
        [Obsolete("Use WorkflowService Get(Form form)")]
        public List<IWorkflow> GetAllWorkFlows(Form form) => _workflowService.Get(form);

        /// <summary>
        /// Updates workflows in the store
        /// </summary>
        /// <param name="workflows">The workflows to update</param>
        /// <returns>The saved workflows</returns>
        [Obsolete("Use WorkflowService Update(IEnumerable<IWorkflow> workflow)")]
        public IEnumerable<IWorkflow> UpdateWorkflow(IEnumerable<IWorkflow> workflows) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Update(workflows);

        /// <summary>
        /// Updates a workflow in the store
        /// </summary>
        /// <param name="workflow">The workflow to update</param>
        /// <returns>The saved workflow</returns>
        [Obsolete("Use WorkflowService Update(IWorkflow workflow)")]
        public IWorkflow UpdateWorkflow(IWorkflow workflow) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Update(workflow);

        /// <summary>
        /// Delete workflow
        /// </summary>
        /// <param name="workflow">The workflow to delete</param>
        [Obsolete("Use WorkflowService Delete(IWorkflow workflow)")]
        public void DeleteWorkflow(IWorkflow workflow, Form form) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Delete(workflow);

        /// <summary>
        /// Delete all workflows by form
        /// </summary>
        /// <param name="form">Form</param>
        [Obsolete("Use WorkflowService Delete(Form form)")]
        public void DeleteWorkflowsByFrom(Form form) => _workflowService.Delete(form);


        /// <summary>
        /// Deletes a workflow in the store
        /// </summary>
        /// <param name="id">The id that should be deleted</param>
        [Obsolete("Use WorkflowService Delete(Guid id)")]
        public void DeleteFile(Guid id) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Delete(id);

        /// <summary>
        /// Deletes a workflow in the store
        /// </summary>
        /// <param name="id">The id that should be deleted</param>
        [Obsolete("Use WorkflowService Delete(Guid id)")]
        public void DeleteFile(string id) => ((IBaseService<WorkflowEventArgs, IWorkflow, IWorkflowEntity>)_workflowService).Delete(new Guid(id));

        /// <summary>
        /// Finds a form path if it exists
        /// </summary>
        /// <param name="id">The Id</param>
        /// <returns>File path as string</returns>
        [Obsolete("This method is deprecated", true)]
		[ExcludeFromCodeCoverage] // Do not need testing, as it is obsolete
        public string Find(string id) => throw new NotImplementedException();

        /// <summary>
        /// Generates a file path based on the ID and the folder
        /// </summary>
        /// <param name="id">ID of the form</param>
        /// <param name="directory">Directory inside the forms root folder</param>
        /// <returns>File path as string</returns>
        [Obsolete("This method is deprecated", true)]
		[ExcludeFromCodeCoverage] // Do not need testing, as it is obsolete
        public string GenerateFileName(string id, string directory = "") => throw new NotImplementedException();

		/// <summary>
		/// Marking this obsolete as an error only stops calls made directly on this type from
		/// compiling. Calls made through IWorkflowStorage still compile and throw
		/// NotImplementedException at run time, and so do Find, GenerateFileName, RootFolderPath
		/// and Folder.
		/// </summary>
		[Obsolete("This method is deprecated", true)]
		[ExcludeFromCodeCoverage] // Do not need testing, as it is obsolete
        public IDictionary<string, IWorkflow> GetAllAsDictionary() => throw new NotImplementedException();

        /// <summary>
        /// Gets the root folder path in an absolute format
        /// </summary>
        /// <returns>The root folder path in an absolute format</returns>
		[Obsolete("This method is deprecated", true)]
		[ExcludeFromCodeCoverage] // Do not need testing, as it is obsolete
		public string RootFolderPath() => throw new NotImplementedException();

        /// <summary>
        /// Finds a form path if it exists using TryGet Pattern
        /// </summary>
        /// <param name="id">The Id</param>
        /// <param name="resultFilePath">The file path if found</param>
        /// <returns>Returns true or false</returns>
        [Obsolete("This method is deprecated", true)]
		[ExcludeFromCodeCoverage] // Do not need testing, as it is obsolete
        public bool TryFind(string id, out string resultFilePath)
        {
            // C# requires the out parameter to be assigned on every path before the method
            // returns.
            resultFilePath = string.Empty;
            return true;
        }
        #endregion
    }
}
