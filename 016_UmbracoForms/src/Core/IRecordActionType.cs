/*
 * Internal contract for an action that runs on one record of a form and reports a status.
 */
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    interface IRecordActionType
    {
        RecordActionStatus Execute( Record record, Form form );
        string Icon { get; set; }
        string JsAction { get; set; }
    }
}
