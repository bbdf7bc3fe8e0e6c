/*
 * Implements the workflow service with no backing store, covering both the single-workflow
 * operations and the per-form ones. Every read is empty, and nothing passed in is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Core.Services
{
    public class NoopWorkflowServices : IWorkflowServices
    {
        #region IBaseService
        public event EventHandler<WorkflowEventArgs> Created;
        public event EventHandler<WorkflowEventArgs> Deleted;
        public event EventHandler<WorkflowEventArgs> Saved;

        public IEnumerable<IWorkflow> Get() => Enumerable.Empty<IWorkflow>();

        public IWorkflow Get(Guid id) => null;

        public IWorkflow Insert(IWorkflow item) => null;

        public IWorkflow Update(IWorkflow item) => null;

        public bool Delete(IWorkflow item) => true;
        #endregion

        public void Delete(Form form)
        {
        }

        /// <summary>
        /// Returns a new empty list on each call, so a caller that adds to it changes no shared
        /// state.
        /// </summary>
        public List<IWorkflow> Get(Form form) => new List<IWorkflow>();

        public IEnumerable<IWorkflow> Insert(Form form, IEnumerable<IWorkflow> workflow) => Enumerable.Empty<IWorkflow>();
    }
}
