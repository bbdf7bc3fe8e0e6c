/*
 * Cancellable event arguments that carry the workflow the event concerns, which handlers can read
 * or replace.
 */
using Umbraco.Core.Events;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core
{
    public class WorkflowEventArgs : CancellableEventArgs
    {
        public WorkflowEventArgs(IWorkflow workflow) => Workflow = workflow;

        public IWorkflow Workflow { get; set; }
    }

}
