/*
 * Internal contract matching the single-record action, except that Execute receives a list of
 * records from one form.
 */
using System.Collections.Generic;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    interface IRecordsetActionType
    {
        RecordActionStatus Execute( List<Record> records, Form form );
        string Icon { get; set; }
        string JsAction { get; set; }
    }
}
