using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Data;
using Umbraco.Forms.Core.Enums;
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Data.CloneHelper;
using Umbraco.Forms.Core.Data.Storage;

namespace Umbraco.Forms.Data.Storage
{
    /// <summary>
    /// Keeps workflow definitions as files in the "workflows" folder, one file per workflow id, and
    /// keeps each form's WorkflowIds in step with those files.
    /// </summary>
    public class WorkflowStorage : BaseFileSystemStorage<Workflow>, IDisposable
    {
        public override string Folder => "workflows";

        public WorkflowStorage()
        {
            Initialize();
        }

        public WorkflowStorage(string path)
        {
            // Path must be set before Initialize so that setup uses the given location.
            Path = path;
            Initialize();
        }

        #region Static Events

        /// <summary>
        /// Occurs before Create
        /// </summary>
        public static event EventHandler<WorkflowEventArgs> Creating;
        /// <summary>
        /// These events are static, so a handler added once receives events from every
        /// WorkflowStorage instance.
        /// </summary>
        public static event EventHandler<WorkflowEventArgs> Created;
        /// <summary>
        /// Occurs before Save
        /// </summary>
        public static event EventHandler<WorkflowEventArgs> Saving;
        public static event EventHandler<WorkflowEventArgs> Saved;
        /// <summary>
        /// Occurs before Delete
        /// </summary>
        public static event EventHandler<WorkflowEventArgs> Deleting;
        public static event EventHandler<WorkflowEventArgs> Deleted;
        #endregion

        public IEnumerable<Workflow> GetAllWorkFlows()
        {
            return GetAll();
        }

        /// <summary>
        /// Ids whose file can't be read are skipped. The result is sorted by SortOrder, not by the
        /// order of the form's ids, e.g. sort orders 3,1 come back as 1,3.
        /// </summary>
        public List<Workflow> GetActiveWorkFlows(Form form, FormState state)
        {
            //lets make a list
            List<Workflow> collection = new List<Workflow>();

            //loop the ids in the forms
            foreach (Guid workflowId in form.WorkflowIds)
            {
                //lets get the workflow
                Workflow workflow = GetWorkflow(workflowId);
                //was there a workflow?
                if (workflow != null && workflow.Active && workflow.ExecutesOn == state)
                {
                    collection.Add(workflow);
                }
            }
            // sort all workflows by sortorder before returning
            return collection.OrderBy(x => x.SortOrder).ToList();
        }

        /// <summary>
        /// Unlike GetActiveWorkFlows, this keeps the form's id order and does not filter on Active
        /// or state.
        /// </summary>
        public List<Workflow> GetAllWorkFlows(Form form)
        {
            //lets make a list
            List<Workflow> collection = new List<Workflow>();

            //loop the ids in the forms
            foreach (Guid workflowId in form.WorkflowIds)
            {
                //lets get the workflow
                Workflow workflow = GetWorkflow(workflowId);
                //was there a workflow?
                if (workflow != null)
                {
                    collection.Add(workflow);
                }
            }

            return collection;
        }

        public Workflow GetWorkflow(Guid id)
        {
            return (GetFromFile(id));
        }

        public Workflow InsertWorkflow(Form form, Workflow workflow)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                // An empty id gets a fresh Guid before Creating fires, so handlers see the final
                // id.
                if (workflow.Id == Guid.Empty)
                {
                    workflow.Id = Guid.NewGuid();
                }
                //lets raise the creating event
                scope.Events.Dispatch(Creating, this, new WorkflowEventArgs(workflow), "WorkflowCreating");

                // New workflows are always stored as active, whatever value the caller passed.
                workflow.Active = true;
                
                SaveToFile(workflow, workflow.Id, "");

                // The file is written before the id is added to the form, so the form never refers
                // to a workflow that hasn't been saved.
                form.WorkflowIds.Add(workflow.Id);
                //now update the form
                using (FormStorage formStorage = new FormStorage())
                {
                    formStorage.UpdateForm(form, "");
                }

                //now raise the created event
                scope.Events.Dispatch(Created, this, new WorkflowEventArgs(workflow), "WorkflowCreated");
                // Events are dispatched through the scope and the scope is completed only once
                // every step has finished.
                scope.Complete();
            }
            
            return workflow;
        }

        /// <summary>The callers' one-argument forms (009): the form is the workflow's own.</summary>
        public Workflow InsertWorkflow(Workflow workflow)
        {
            using (var formStorage = new FormStorage())
                return InsertWorkflow(formStorage.GetForm(workflow.Form), workflow);
        }

        public bool DeleteWorkflow(Workflow workflow)
        {
            using (var formStorage = new FormStorage())
                return DeleteWorkflow(formStorage.GetForm(workflow.Form), workflow);
        }

        public bool DeleteWorkflow(Form form, Workflow workflow)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                //lets raise the deleting event
                scope.Events.Dispatch(Deleting, this, new WorkflowEventArgs(workflow), "WorkflowDeleting");

                //remove the workflowid from the form
                form.WorkflowIds.Remove(workflow.Id);
                // The form drops the id before the file is deleted, so the form stops referring to
                // the workflow before it disappears.
                using (FormStorage formStorage = new FormStorage())
                {
                    formStorage.UpdateForm(form, "");
                }

                //now delete the workflow
                DeleteFile(workflow.Id);

                //raise the deleted event
                scope.Events.Dispatch(Deleted, this, new WorkflowEventArgs(workflow), "WorkflowDeleted");
                scope.Complete();
            }
            // Always returns true. A failure shows up as an exception instead.
            return true;
        }

        /// <summary>
        /// Only rewrites the workflow's file. The form's WorkflowIds list is left unchanged.
        /// </summary>
        public Workflow UpdateWorkflow(Workflow workflow)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                //lets raise the saving event
                scope.Events.Dispatch(Saving, this, new WorkflowEventArgs(workflow), "WorkflowSaving");

                //now update the workflow
                SaveToFile(workflow, workflow.Id, "");

                //raise the saved event
                scope.Events.Dispatch(Saved, this, new WorkflowEventArgs(workflow), "WorkflowSaved");
                scope.Complete();
            }
            return workflow;
        }
        public void Dispose()
        {
        }
    }
}
