/*
 * An authenticated page that runs a record action, chosen by its provider Guid, against one record
 * or a list of records of a form. It writes the resulting RecordActionStatus name as the response
 * body. The request parameters decide which path runs. A list of records uses the record-set
 * provider collection, and a single record uses the single-record collection. When form or action
 * is missing, or neither records nor record is given, the default status name is written without
 * running anything.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.UI.Webservices {
    public partial class RecordActions : umbraco.BasePages.UmbracoEnsuredPage {

        protected void Page_Load(object sender, EventArgs e) {
            
            Response.ContentType = "text/html";

            var form = Request["form"];
            var action = Request["action"]; //The AddOn Guid
            var record = Request["record"]; //Optional
            var records = Request["records"]; //Optional - but split by commas if present
            var status = default(RecordActionStatus).ToString();
            if (!string.IsNullOrEmpty(form) && !string.IsNullOrEmpty(action))
            {
                // When both are sent, records wins over record.
                if (!string.IsNullOrEmpty(records))
                {
                    // The value is trimmed of whitespace and then of outer commas before
                    // splitting. Example: " a,b, " becomes "a,b" and then [a, b]. An empty entry
                    // such as in "a,,b" is not a Guid and throws.
                    status = ExecuteRecordSetAction(new Guid(form), records.Trim().Trim(',').Split(','), new Guid(action)).ToString() ;
                }
                else if (!string.IsNullOrEmpty(record))
                    status = ExecuteSingleRecordAction(new Guid(form), new Guid(record), new Guid(action)).ToString();                

            }
                    
            Response.Write(status);            
        }

        private RecordActionStatus ExecuteRecordSetAction(Guid form, string[] recordIds, Guid action)
        {
            // The action Guid is looked up in the record-set collection, a different one from the
            // single-record path.
            var recordActionType = RecordsetActionTypeProviderCollection.Instance.GetProvider(action);

            var formStorage = new FormStorage();

            var frm = formStorage.GetForm(form);

            formStorage.Dispose();

            List<Record> records = new List<Record>();

            var recordStorage = new RecordStorage();

            // Records are loaded one by one in list order and passed to the provider in that
            // order.
            foreach (var recordid in recordIds)
            {
                records.Add(recordStorage.GetRecord(new Guid(recordid)));
            }

            recordStorage.Dispose();

            return recordActionType.Execute(records, frm);
        }

        private RecordActionStatus ExecuteSingleRecordAction(Guid form, Guid recordId, Guid action)
        {
            var recordAction = RecordActionTypeProviderCollection.Instance.GetProvider(action);
            var formStorage = new FormStorage();

            var frm = formStorage.GetForm(form);

            formStorage.Dispose();

            var recordStorage = new RecordStorage();

            var record = recordStorage.GetRecord(recordId);

            recordStorage.Dispose();

            // The form is loaded and its storage disposed before the action runs, so the action
            // gets detached objects.
            return recordAction.Execute(record, frm);
        }        
    }
}
