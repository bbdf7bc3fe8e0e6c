/*
 * At startup, hooks static storage and record service events to workflow handling. A newly created
 * form gets an email workflow attached, and six record events all go to
 * WorkflowService.ExecuteWorkFlows. Each Execute call subscribes the handlers again, so running it
 * twice would make every handler fire twice.
 */
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Tasks;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework.Tasks;

namespace Umbraco.Forms.MVC.Tasks
{
	[Task("75C82EF1-1B0B-410B-BB4A-3E2C998D548B", "post-app-startup-complete", ContinueOnFailure = true)]
    public class SubscribeToEventsTask : AbstractWebTask
    {
        public SubscribeToEventsTask(IUmbracoApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public override void Execute(TaskExecutionContext context)
        {
            FormStorage.FormCreated += FormStorage_FormCreated;
            RecordService.RecordApproved += FormService_FormEvent;
            RecordService.RecordOpened += FormService_FormEvent;
            RecordService.RecordPartiallySubmitted += FormService_FormEvent;
            RecordService.RecordResumed += FormService_FormEvent;
            RecordService.RecordSubmitted += FormService_FormEvent;
            RecordService.RecordDeleted += FormService_FormEvent;
        }

        private void FormStorage_FormCreated(object sender, FormEventArgs e)
        {
            WorkflowService.AttachEmailWorkflow(e.Form);
        }

        /// <summary>
        /// Shared by all six record events. The sender is cast to RecordService, so raising these
        /// events from any other sender type throws.
        /// </summary>
        private void FormService_FormEvent(object sender, Core.RecordEventArgs e)
        {
            WorkflowService.ExecuteWorkFlows((RecordService)sender, e);
        }
    }
}
