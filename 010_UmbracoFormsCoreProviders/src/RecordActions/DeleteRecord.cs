/*
 * Defines a record action that deletes a form record after the user confirms. Execute builds the
 * same storage and service chain as the approve action and passes the record and form to the
 * record service's Delete.
 */
using System;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Providers.RecordActions
{
    public sealed class DeleteRecord : RecordActionType
    {
        public DeleteRecord()
        {
            Description = "Deletes a record";
            Icon = "icon-trash red";
            Id = new Guid("cb126b76-9011-11df-a4ee-0800200c9a66");
            Name = "Delete";
        }

        /// <summary>
        /// These two overrides supply the confirmation flag and prompt text for this action alone.
        /// </summary>
        public override bool NeedsConfirm => true;
        public override string ConfirmMessage => "Are you sure you want to delete this entry?";

        public override RecordActionStatus Execute(Record record, Form form)
        {
            var recordStorage = new RecordStorage();
            var workflowStorage = new WorkflowStorage();
            var workflowService = new WorkflowService(recordStorage, workflowStorage);
            var recordService = new RecordService(recordStorage, workflowService);
            // Completed follows only when Delete returns; an exception from it leaves Execute
            // without a status.
            recordService.Delete(record, form);

            return RecordActionStatus.Completed;
        }
    }
}
