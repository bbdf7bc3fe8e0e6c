/*
 * Saves one step of a multi-page form posted in the current request and moves the form's record
 * service on. Both methods load the form and either open a new record or resume an existing one.
 * They then read every field on the posted page from the request, write those values onto the
 * record's fields, and submit, advance or go back. The first method writes the record and its
 * fields to storage. The second can instead keep the record in the session under
 * "currentContourRecord", writing to storage only when storeRecord is true. Each returns the form
 * and the record id for the caller to carry into the next step.
 */
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Services;
using System.Collections.Generic;
using System.Web.Mvc;
using System;


namespace Umbraco.Forms.Mvc.BusinessLogic
{
    /// <summary>
    /// Result of a step: the loaded form and the id of the record being filled.
    /// </summary>
    public class FormSaveData{
        public Form Form { get; set; }
        public Guid RecordId { get; set; }
    }

    public class FormRecordSaver
    {
        /// <summary>
        /// formStep is 1-based and indexes form.Pages as formStep - 1, so 0 or a value above the
        /// page count throws; a non-empty recordId must parse as a Guid.
        /// </summary>
        public static FormSaveData HandleContourFormSubmit(Guid FormId, string recordId, int formStep, int currentPageId, ControllerContext context, bool previousClicked)
        {
            FormSaveData saveData = new FormSaveData();
            Form form;
            Dictionary<Guid, List<object>> values = new Dictionary<Guid, List<object>>();
            // This storage instance is used only to insert a new record; the record and field
            // storages below are separate instances.
            using (RecordStorage storage = new RecordStorage())
            {
                using (FormStorage formStorage = new FormStorage())
                {
                    form = formStorage.GetForm(FormId);
                    RecordService service = null;
                    if (!string.IsNullOrEmpty(recordId))
                    {
                        // An existing record is loaded through its own storage instance and the
                        // service resumes it; otherwise a new record is created by Open.
                        RecordStorage rs = new RecordStorage();
                        Record currentRecord = rs.GetRecord(new Guid(recordId));
                        rs.Dispose();
                        service = new RecordService(form, currentRecord, true);
                    }
                    else
                        service = new RecordService(form, true);
                    using (service)
                    {
                        if (!string.IsNullOrEmpty(recordId))
                            service.Resume(formStep - 1);
                        else
                            service.Open(true);
                        // First pass: each field's type is bound to that field and then reads its
                        // value from the request. Values are keyed by field id, so a page listing
                        // the same field twice throws on Add.
                        foreach (FieldSet set in service.Form.Pages[formStep - 1].FieldSets)
                        {
                            foreach (Field field in set.Fields)
                            {
                                Field theField = field;
                                field.FieldType.AssociatedField = theField;
                                List<object> value = field.FieldType.ProcessValue(context.HttpContext);
                                values.Add(theField.Id, value);
                            }
                        }

                        Record record = service.Record;
                        // Only a new record gets the client address and page id and is inserted,
                        // before its fields are written against record.Id.
                        if (string.IsNullOrEmpty(recordId))
                        {
                            record.IP = context.HttpContext.Request.UserHostAddress;
                            record.UmbracoPageId = currentPageId;

                            storage.InsertRecord(record, form);
                        }

                        // Second pass over the same page, in the same order, using the values read
                        // above.
                        foreach (FieldSet set in service.Form.Pages[formStep - 1].FieldSets)
                        {
                            foreach (Field field in set.Fields)
                            {
                                Field theField = field;
                                List<object> value = values[theField.Id];
                                RecordField rf = record.GetRecordField(theField.Id);
                                // A field the record does not have yet is inserted and added to
                                // RecordFields. One it already has, for example from an earlier
                                // visit to this page, has its values replaced and updated in
                                // storage.
                                if (rf == null)
                                {
                                    Guid key = theField.Id;
                                    RecordField recordField = new RecordField { Field = theField, Key = key, Record = record.Id, Values = value };
                                    using (RecordFieldStorage recordFieldStorage = new RecordFieldStorage())
                                    {
                                        recordFieldStorage.InsertRecordField(recordField);
                                    }
                                    record.RecordFields.Add(key, recordField);

                                }
                                else
                                {
                                    rf.Values = value;
                                    using (RecordFieldStorage recordFieldStorage = new RecordFieldStorage())
                                    {
                                        recordFieldStorage.UpdateRecordField(rf);
                                    }
                                }
                            }
                        }
                        // Example: with 3 pages, step 3 without Previous submits and step 2
                        // without Previous advances. Any step with Previous clicked goes back,
                        // even the last one.
                        if (form.Pages.Count == formStep && !previousClicked)
                        {
                            service.Submit();
                        }
                        else if (!previousClicked)
                        {
                            service.NextPage();
                        }
                        else
                        {
                            service.PreviousPage();
                        }
                        // The id is read after Submit, NextPage or PreviousPage, so it names the
                        // record the service holds at the end.
                        saveData.RecordId = record.Id;
                    }
                }
            }
            saveData.Form = form;
            return saveData;
        }

        /// <summary>
        /// Same flow as HandleContourFormSubmit, but with storeRecord false nothing is inserted or
        /// updated in storage and the record lives in session state between steps.
        /// </summary>
        public static FormSaveData HandleContourFormSubmitWithoutRSStorage(Guid FormId, string recordId, int formStep, int currentPageId, ControllerContext context, bool previousClicked, bool storeRecord)
        {
            FormSaveData saveData = new FormSaveData();
            Form form;
            Dictionary<Guid, List<object>> values = new Dictionary<Guid, List<object>>();
            using (RecordStorage storage = new RecordStorage())
            {
                using (FormStorage formStorage = new FormStorage())
                {
                    form = formStorage.GetForm(FormId);
                    RecordService service = null;
                    if (!string.IsNullOrEmpty(recordId))
                    {
                        Record currentRecord = null;
                        if (storeRecord)
                        {
                            RecordStorage rs = new RecordStorage();
                            currentRecord = rs.GetRecord(new Guid(recordId));
                            rs.Dispose();
                        }
                        else
                        {
                            // If the session no longer holds a record, recordId is cleared so the
                            // step is handled as a new record opened from scratch.
                            currentRecord = (Record)context.HttpContext.Session["currentContourRecord"];
                            if (currentRecord == null) recordId = null;
                        }
                        // With storage on, a resumed record comes from the database; with it off,
                        // it comes from the session, or a new record is opened when none was
                        // found.
                        service = string.IsNullOrEmpty(recordId) ? new RecordService(form, false) : new RecordService(form, currentRecord, false);
                    }
                    else
                        service = new RecordService(form, false);
                    using (service)
                    {
                        if (!string.IsNullOrEmpty(recordId))
                            service.Resume(formStep - 1);
                        else
                            service.Open(false);
                        foreach (FieldSet set in service.Form.Pages[formStep - 1].FieldSets)
                        {
                            foreach (Field field in set.Fields)
                            {
                                Field theField = field;
                                field.FieldType.AssociatedField = theField;
                                List<object> value = field.FieldType.ProcessValue(context.HttpContext);
                                values.Add(theField.Id, value);
                            }
                        }

                        Record record = service.Record;
                        if (string.IsNullOrEmpty(recordId))
                        {
                            record.IP = context.HttpContext.Request.UserHostAddress;
                            record.UmbracoPageId = currentPageId;

                            if (storeRecord)
                            {
                                storage.InsertRecord(record, form);
                            }
                            else
                            {
                                // BuildRecord is called in place of InsertRecord, and the record
                                // is stored in the session right away.
                                storage.BuildRecord(record, form);
                                context.HttpContext.Session["currentContourRecord"] = record;
                            }

                        }

                        foreach (FieldSet set in service.Form.Pages[formStep - 1].FieldSets)
                        {
                            foreach (Field field in set.Fields)
                            {
                                Field theField = field;
                                List<object> value = values[theField.Id];
                                RecordField rf = record.GetRecordField(theField.Id);
                                if (rf == null)
                                {
                                    Guid key = theField.Id;
                                    RecordField recordField = new RecordField { Field = theField, Key = key, Record = record.Id, Values = value };
                                    // Without storage the field still goes into RecordFields, so
                                    // the session copy carries every value entered so far.
                                    if (storeRecord)
                                    {
                                        using (RecordFieldStorage recordFieldStorage = new RecordFieldStorage())
                                        {
                                            recordFieldStorage.InsertRecordField(recordField);
                                        }
                                    }
                                    record.RecordFields.Add(key, recordField);

                                }
                                else
                                {
                                    rf.Values = value;
                                    if (storeRecord)
                                    {
                                        using (RecordFieldStorage recordFieldStorage = new RecordFieldStorage())
                                        {
                                            recordFieldStorage.UpdateRecordField(rf);
                                        }
                                    }
                                }
                            }
                        }
                        // Stored again after the fields are filled, so the session entry reflects
                        // this page's values.
                        if (!storeRecord) context.HttpContext.Session["currentContourRecord"] = record;
                        if (form.Pages.Count == formStep && !previousClicked)
                        {
                            service.Submit();

                            // The XML cache is refreshed only for stored records and only when it
                            // is enabled in Configuration.
                            if (Configuration.UseXmlCache && storeRecord) storage.UpdateRecordXml(record, form);
                        }
                        else if (!previousClicked)
                        {
                            service.NextPage();
                        }
                        else
                        {
                            service.PreviousPage();
                        }
                        saveData.RecordId = record.Id;
                    }
                }
            }
            saveData.Form = form;
            return saveData;
        }
    }
}
