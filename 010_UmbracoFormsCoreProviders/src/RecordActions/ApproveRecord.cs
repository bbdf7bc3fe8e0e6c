/*
 * Defines a record action that approves a submitted form record. The constructor sets its
 * description, icon, fixed Guid and name, and Execute builds storage and service objects, then
 * hands the record and its form to the record service's Approve.
 */
using System;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Providers.RecordActions
{
    public sealed class ApproveRecord : RecordActionType
    {
        public ApproveRecord()
        {
            Description = "Approves a record";
            Icon = "approve.png";
            Id = new Guid("cb126b72-9011-11df-a4ee-0800200c9a66");
            Name = "Approve";
        }

        public override RecordActionStatus Execute(Record record, Form form)
        {
            // A new storage and service chain is built on every call; each object takes the
            // one built before it.
            var recordStorage = new RecordStorage();
            var workflowStorage = new WorkflowStorage();
            var workflowService = new WorkflowService(recordStorage, workflowStorage);
            var recordService = new RecordService(recordStorage, workflowService);
            // Completed is returned only when Approve returns; an exception from it propagates out
            // of Execute with no status.
            recordService.Approve(record, form);

            return RecordActionStatus.Completed;
        }
    }
}
