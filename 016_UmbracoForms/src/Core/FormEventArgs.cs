/*
 * Event arguments that let handlers cancel an operation on a form, on a record (given with its
 * form and state) or on a data source. Each carries its subject as a settable property set by the
 * constructor.
 */
using Umbraco.Core.Events;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    public class FormEventArgs : CancellableEventArgs
    {
        public FormEventArgs(Form form) { Form = form; }
        public Form Form { get; set; }
    }

    public class RecordEventArgs : CancellableEventArgs
    {
        public RecordEventArgs(Record record, Form form, FormState state) { Record = record; Form = form; State = state; }
        public Record Record { get; set; }
        public Form Form { get; set; }
        public FormState State { get; set; }
    }

    public class FormDataSourceEventArgs : CancellableEventArgs
    {
        public FormDataSourceEventArgs(FormDataSource formDataSource) { FormDataSource = formDataSource; }
        public FormDataSource FormDataSource { get; set; }
    }
}
