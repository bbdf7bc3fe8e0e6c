/*
 * Defines a record action whose behaviour is carried by a script string that opens an editor page
 * for the selected record. Execute itself performs no work.
 */
using System;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Core.Providers.RecordActions
{
    public sealed class EditRecord : RecordActionType
    {
        public EditRecord()
        {
            Description = "Opens the record editor to allow to change values after the record has been submitted";
            Icon = "edit.png";
            Id = new Guid("461ea480-9334-11df-981c-0800200c9a66");
            Name = "Edit values";
            // The script appends the value of selectedContextGuid to the page's query string.
            JsAction = "window.open('previewFormDialog.aspx?recordGuid=' + selectedContextGuid);";
        }

        public override RecordActionStatus Execute(Record record, Form form)
        {
            return RecordActionStatus.Failed;
        }
    }
}
