/*
 * Reads and writes form records across three tables: a record row, one row per record field and
 * one row per value, plus one XML row per record. A record is written in this order: its record
 * row is inserted or updated, its field and value rows are deleted and written again through
 * RecordFieldStorage on the same DatabaseContext, and then its XML row is replaced. Reading does
 * the reverse and attaches each field row to the form field with the same id when the form can be
 * found. Deletes go from value rows up to the record row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Umbraco.Core;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Data.Storage
{
    /// <summary>Records and their values in the database (UFRecords, UFRecordFields, UFRecordDataString) plus the
    /// XML row per record that the entries grid reads (UFrecordsXml).</summary>
    public class RecordStorage : IDisposable
    {
        /// <summary>
        /// Either supplied by the caller or taken from ApplicationContext.Current, and handed to
        /// RecordFieldStorage so that field writes use the same database.
        /// </summary>
        private readonly DatabaseContext _databaseContext;

        public RecordStorage() : this(ApplicationContext.Current.DatabaseContext) { }

        public RecordStorage(DatabaseContext databaseContext) { _databaseContext = databaseContext; }

        private Umbraco.Core.Persistence.Database Db { get { return _databaseContext.Database; } }

        /// <summary>The record, or an empty Record (Id == Guid.Empty) when there is none.</summary>
        public Record GetRecord(Guid id)
        {
            // When no row exists, an empty Record is returned instead of null, so callers test for
            // Id == Guid.Empty.
            var row = Db.Fetch<RecordRow>("SELECT * FROM UFRecords WHERE Id = @0", id).FirstOrDefault();
            return row == null ? new Record() : Load(row, null);
        }

        public List<Record> GetAllRecords(Guid formId)
        {
            Form form;
            // The form is looked up once and passed to Load for every row, so Load skips its own
            // per-record lookup; rows come back ordered by Created.
            using (var forms = new FormStorage()) form = forms.GetFormFromCache(formId);
            return Db.Fetch<RecordRow>("SELECT * FROM UFRecords WHERE Form = @0 ORDER BY Created", formId).Select(r => Load(r, form)).ToList();
        }

        private Record Load(RecordRow row, Form form)
        {
            var record = new Record
            {
                Id = row.Id, Form = row.Form, Created = row.Created, Updated = row.Updated, State = (FormState)row.State,
                CurrentPage = row.CurrentPage ?? Guid.Empty, UmbracoPageId = row.UmbracoPageId ?? 0, IP = row.IP, MemberKey = row.MemberKey
            };
            // The form is null on the GetRecord path or when the lookup found nothing. If the form
            // still cannot be found, fields stays empty, each RecordField gets a null Field, and
            // its values are still loaded by FieldId.
            if (form == null)
                using (var forms = new FormStorage()) form = forms.GetFormFromCache(row.Form);
            var fields = form != null ? form.AllFields : new List<Field>();
            foreach (var f in Db.Fetch<FieldRow>("SELECT * FROM UFRecordFields WHERE Record = @0", row.Id))
            {
                // Field is matched by id, so a value whose field is no longer in the form keeps
                // its FieldId with a null Field.
                var rf = new RecordField { Key = f.Key, Record = row.Id, FieldId = f.Field, Field = fields.FirstOrDefault(x => x.Id == f.Field) };
                rf.FieldId = f.Field;
                // Values come back as strings in row Id order, whatever type they had when saved;
                // a DateTime stored in "s" format is returned as that string.
                rf.Values = Db.Fetch<string>("SELECT Value FROM UFRecordDataString WHERE [Key] = @0 ORDER BY Id", f.Key).Cast<object>().ToList();
                // Keyed by field id through the indexer, so when two field rows name the same
                // field, the later one replaces the earlier.
                record.RecordFields[f.Field] = rf;
            }
            return record;
        }

        /// <summary>Inserts the record with its values, or updates it when its id is stored already.</summary>
        public void InsertRecord(Record record, Form form)
        {
            // A record whose id is already stored goes to UpdateRecord, so calling this method
            // twice does not duplicate rows.
            if (record.Id == Guid.Empty) record.Id = Guid.NewGuid();
            if (Db.ExecuteScalar<int>("SELECT COUNT(*) FROM UFRecords WHERE Id = @0", record.Id) > 0)
            {
                UpdateRecord(record, form);
                return;
            }
            // record.Form is overwritten with the given form's id before it is written.
            record.Form = form.Id;
            // An empty CurrentPage is stored as NULL, which Load turns back into Guid.Empty.
            // MemberKey is stored as its string form.
            Db.Execute("INSERT INTO UFRecords (Id, Form, Created, Updated, State, CurrentPage, UmbracoPageId, IP, MemberKey) VALUES (@0, @1, @2, @3, @4, @5, @6, @7, @8)",
                record.Id, record.Form, record.Created, record.Updated, (int)record.State, record.CurrentPage == Guid.Empty ? (object)null : record.CurrentPage,
                record.UmbracoPageId, record.IP, record.MemberKey == null ? null : record.MemberKey.ToString());
            InsertFields(record);
            UpdateRecordXml(record, form);
        }

        public void UpdateRecord(Record record, Form form)
        {
            // Created is not part of the update. Form is set to form.Id in the row, but
            // record.Form is not changed in memory here.
            Db.Execute("UPDATE UFRecords SET Form = @0, Updated = @1, State = @2, CurrentPage = @3, UmbracoPageId = @4, IP = @5, MemberKey = @6 WHERE Id = @7",
                form.Id, record.Updated, (int)record.State, record.CurrentPage == Guid.Empty ? (object)null : record.CurrentPage, record.UmbracoPageId, record.IP,
                record.MemberKey == null ? null : record.MemberKey.ToString(), record.Id);
            // Field and value rows are replaced rather than merged. The non-empty Keys from the
            // in-memory record are reused, because InsertRecordField keeps a Key that is already
            // set.
            DeleteFields(record.Id);
            InsertFields(record);
            UpdateRecordXml(record, form);
        }

        private void InsertFields(Record record)
        {
            using (var storage = new RecordFieldStorage(_databaseContext))
                foreach (var rf in record.RecordFields.Values)
                {
                    // Points every field at this record, even one built for another record id.
                    rf.Record = record.Id;
                    storage.InsertRecordField(rf);
                }
        }

        private void DeleteFields(Guid recordId)
        {
            // The value rows must be deleted first, because they are found through the field rows;
            // deleting the field rows first would leave the value rows behind with nothing to find
            // them by.
            Db.Execute("DELETE FROM UFRecordDataString WHERE [Key] IN (SELECT [Key] FROM UFRecordFields WHERE Record = @0)", recordId);
            Db.Execute("DELETE FROM UFRecordFields WHERE Record = @0", recordId);
        }

        /// <summary>Fills Id, Form, Created, State and an empty RecordField per form field (nothing stored).</summary>
        public void BuildRecord(Record record, Form form)
        {
            // Nothing is written to the database. Created is kept if already set, and Updated is
            // always reset. Only fields missing from the record are added: for a form with 3
            // fields and a record holding 1 of them, 2 empty RecordFields with new keys are added.
            if (record.Id == Guid.Empty) record.Id = Guid.NewGuid();
            record.Form = form.Id;
            if (record.Created == DateTime.MinValue) record.Created = DateTime.Now;
            record.Updated = DateTime.Now;
            foreach (var field in form.AllFields.Where(f => !record.RecordFields.ContainsKey(f.Id)))
                record.RecordFields.Add(field.Id, new RecordField { Key = Guid.NewGuid(), Record = record.Id, Field = field });
        }

        /// <summary>Rewrites the record's row in UFrecordsXml from Record.ToXml.</summary>
        public void UpdateRecordXml(Record record, Form form)
        {
            // The delete followed by the insert acts as a replace of the single XML row. Its Page
            // column takes UmbracoPageId.
            var xml = record.ToXml(new XmlDocument()).OuterXml;
            Db.Execute("DELETE FROM UFrecordsXml WHERE Id = @0", record.Id);
            Db.Execute("INSERT INTO UFrecordsXml (Id, Form, Xml, Page, Created) VALUES (@0, @1, @2, @3, @4)", record.Id, form.Id, xml, record.UmbracoPageId, record.Created);
        }

        /// <summary>Deletes the record, its fields, values and XML row.</summary>
        public void DeleteRecord(Record record)
        {
            // Value and field rows go first, then the XML row, then the record row.
            DeleteFields(record.Id);
            Db.Execute("DELETE FROM UFrecordsXml WHERE Id = @0", record.Id);
            Db.Execute("DELETE FROM UFRecords WHERE Id = @0", record.Id);
        }

        public void DeleteFormRecords(Form form)
        {
            // Ids are fetched first, and each record is then deleted on its own; DeleteRecord only
            // reads Id, so a bare Record is enough.
            foreach (var id in Db.Fetch<Guid>("SELECT Id FROM UFRecords WHERE Form = @0", form.Id))
                DeleteRecord(new Record { Id = id });
        }

        public void Dispose() { }

        /// <summary>
        /// Maps UFRecords columns. The nullable CurrentPage and UmbracoPageId accept NULL columns,
        /// and State is the int that Load casts to FormState.
        /// </summary>
        public class RecordRow
        {
            public Guid Id { get; set; }
            public Guid Form { get; set; }
            public DateTime Created { get; set; }
            public DateTime Updated { get; set; }
            public int State { get; set; }
            public Guid? CurrentPage { get; set; }
            public int? UmbracoPageId { get; set; }
            public string IP { get; set; }
            public string MemberKey { get; set; }
        }

        /// <summary>
        /// Maps UFRecordFields columns; Key is what the value rows in UFRecordDataString refer to.
        /// </summary>
        public class FieldRow
        {
            public Guid Key { get; set; }
            public Guid Field { get; set; }
            public Guid Record { get; set; }
            public string DataType { get; set; }
        }
    }

    /// <summary>A record's field row and its value rows (one per value, in order).</summary>
    public class RecordFieldStorage : IDisposable
    {
        private readonly DatabaseContext _databaseContext;

        public RecordFieldStorage() : this(ApplicationContext.Current.DatabaseContext) { }
        public RecordFieldStorage(DatabaseContext databaseContext) { _databaseContext = databaseContext; }

        public RecordField InsertRecordField(RecordField recordField)
        {
            // The key is assigned before the field row is written so that the value rows can point
            // at it.
            if (recordField.Key == Guid.Empty) recordField.Key = Guid.NewGuid();
            // DataType is null when the field or its field type is missing, for example when the
            // field is no longer in the form.
            var dataType = recordField.Field != null && recordField.Field.FieldType != null ? recordField.Field.FieldType.DataType.ToString() : null;
            // Writes FieldId, not Field.Id, so the row is correct even when Field is null.
            _databaseContext.Database.Execute("INSERT INTO UFRecordFields ([Key], Field, Record, DataType) VALUES (@0, @1, @2, @3)",
                recordField.Key, recordField.FieldId, recordField.Record, dataType);
            InsertValues(recordField);
            return recordField;
        }

        /// <summary>Replaces the value rows.</summary>
        public RecordField UpdateRecordField(RecordField recordField)
        {
            // Only the value rows are replaced; the field row is left unchanged.
            _databaseContext.Database.Execute("DELETE FROM UFRecordDataString WHERE [Key] = @0", recordField.Key);
            InsertValues(recordField);
            return recordField;
        }

        private void InsertValues(RecordField recordField)
        {
            // Null Values writes no rows. DateTimes use the "s" pattern yyyy-MM-ddTHH:mm:ss; other
            // values use the invariant culture, so 1.5 is stored as "1.5" in any locale, and a
            // null value becomes an empty string.
            foreach (var value in recordField.Values ?? new List<object>())
                _databaseContext.Database.Execute("INSERT INTO UFRecordDataString ([Key], Value) VALUES (@0, @1)", recordField.Key,
                    value is DateTime ? ((DateTime)value).ToString("s") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Dispose() { }
    }

    public enum Sorting
    {
        /// <summary>
        /// The lower-case names are aliases with the same values, so Enum.Parse of "ascending" or
        /// of "ASC" yields the same member.
        /// </summary>
        ASC, DESC, ascending = ASC, descending = DESC
    }
}
