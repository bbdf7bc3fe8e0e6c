/*
 * Wraps a form for dynamic access and lazily exposes its stored records as a list of record
 * wrappers. The string and Guid constructors load the form from form storage and dispose the
 * storage right away. The third constructor takes an already loaded form as is.
 */
using System;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using System.Collections.Generic;
namespace Umbraco.Forms.Core.DynamicObjects
{
    public class DynamicForm : System.Dynamic.DynamicObject
    {
        private Form _form;
        private DynamicRecordList _records;

        public DynamicForm(string formId)
        {
            FormStorage storage = new FormStorage();
            Guid g;
            // A string that parses as a Guid is looked up by Guid, and any other string goes to
            // the string overload of GetForm.
            if (GuidHelper.GuidTryParse(formId, out g))
            {
                _form = storage.GetForm(new Guid(formId));
            }
            else
            {
                _form = storage.GetForm(formId);
            }
            storage.Dispose();
        }

        public DynamicForm(Guid formId)
        {
            FormStorage storage = new FormStorage();
            _form = storage.GetForm(formId);
            storage.Dispose();
        }

        public DynamicForm(Form form)
        {
            _form = form;
        }

        public DynamicRecordList Records
        {
            get
            {
                // Records are read from storage only on the first access and then cached in
                // _records. Later reads return the same list, so records saved after that first
                // read do not show up.
                if (_records == null)
                {
                    List<DynamicRecord> list = new List<DynamicRecord>();
                    RecordStorage rStorage = new RecordStorage();
                    var records = rStorage.GetAllRecords(_form.Id);
                    foreach (var r in records)
                    {
                        list.Add(new DynamicRecord(r));
                    }
                    _records = new DynamicRecordList(list);
                    rStorage.Dispose();
                }
                return _records;
            }
        }
    }
}
