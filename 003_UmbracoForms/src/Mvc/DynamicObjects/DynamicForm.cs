/*
 * Exposes Forms data to dynamic view code. DynamicForm loads a Form by Guid, or by a string that
 * is not a Guid, and on first read of Records loads all of that form's records into a cached
 * DynamicRecordList. DynamicRecord answers dynamic member reads by matching field captions first,
 * then by reflection over the wrapped Record's properties. DynamicRecordList runs string Where and
 * OrderBy through System.Linq.Dynamic. Other calls fall back to reflection on its Items and then
 * to extension methods, and any returned sequence of records is wrapped in a new list. Library
 * turns the XML from the core record queries into such lists.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Mvc.DynamicObjects
{
    public class DynamicForm : DynamicObject
    {
        private Form _form;

        private DynamicRecordList _records;

        /// <summary>
        /// The string is tried as a Guid first, so a Guid-shaped value loads by id and anything
        /// else goes to the string overload of GetForm; the storage is disposed once the form is
        /// loaded.
        /// </summary>
        public DynamicForm(string formId)
        {
            var formStorage = new FormStorage();

            Guid result;
            if (GuidHelper.GuidTryParse(formId, out result))
            {
                _form = formStorage.GetForm(new Guid(formId));
            }
            else
            {
                _form = formStorage.GetForm(formId);
            }

            formStorage.Dispose();
        }

        public DynamicForm(Guid formId)
        {
            var formStorage = new FormStorage();
            _form = formStorage.GetForm(formId);
            formStorage.Dispose();
        }

        public DynamicForm(Form form)
        {
            _form = form;
        }

        public DynamicRecordList Records
        {
            get
            {
                // Loaded on first read and kept in _records, so later reads reuse the same list
                // and do not see records stored afterwards.
                if (_records == null)
                {
                    var records = new List<DynamicRecord>();
                    var recordStorage = new RecordStorage();

                    // Needs a loaded _form, since its Id selects which records are read.
                    foreach (var record in recordStorage.GetAllRecords(_form.Id))
                        records.Add(new DynamicRecord(record));

                    _records = new DynamicRecordList(records);

                    recordStorage.Dispose();
                }

                return _records;
            }
        }
    }

    public class DynamicRecord : DynamicObject
    {
        private Record _record;

        /// <summary>
        /// Set by the DynamicRecordList constructors to the list that wraps this record.
        /// </summary>
        internal DynamicRecordList ownerList;

        public DynamicRecord(Record record)
        {
            _record = record;
        }

        /// <summary>
        /// Creates a record with no backing Record; TryGetMember then yields null for every member,
        /// and the typed properties return their defaults.
        /// </summary>
        public DynamicRecord()
            : base()
        {
        }

        /// <summary>
        /// Compares captions exactly and case-sensitively, unlike the cleaned, case-insensitive
        /// match in TryGetMember; returns false when no field matches.
        /// </summary>
        public bool HasField(string caption)
        {
            var match = _record.RecordFields.Where(f => f.Value.Field.Caption == caption);
            return match.Any();
        }

        public bool HasField(Guid fieldId)
        {
            var match = _record.RecordFields.Where(f => f.Value.Field.Id == fieldId);
            return match.Any();
        }

        /// <summary>
        /// Uses First, so it throws InvalidOperationException when no caption matches; call
        /// HasField beforehand. With duplicate captions, the first one enumerated wins.
        /// </summary>
        public RecordField GetField(string caption)
        {
            return _record.RecordFields.Where(f => f.Value.Field.Caption == caption).First().Value;
        }

        public RecordField GetField(Guid fieldId)
        {
            return _record.RecordFields.Where(f => f.Value.Field.Id == fieldId).First().Value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_record != null)
            {
                // A caption matches when, after dropping every character other than letters,
                // digits and hyphens, it equals the member name ignoring case. For
                // example, "Name*" matches "name" and "First Name" matches "FirstName".
                var name = binder.Name;

                //Test to see if there is a question or field with the name, this allows for fields that are named to match 
                //properties of Umbraco.Forms.Core.Record, for example if you have a field called State

                //'allow' special and unicode characters in the Caption name (strip them out)
                Regex Cleanregex = new Regex("[^a-zA-Z0-9-]");

                //test to see if the name matches a field in the record
                if (_record.RecordFields.Where(f => Cleanregex.Replace(f.Value.Field.Caption, "").ToLower() == name.ToLower()).Count() > 0)
                {
                    //if it does, return that fields value(s)
                    result = _record.RecordFields.Where(f => Cleanregex.Replace(f.Value.Field.Caption, "").ToLower() == name.ToLower()).First().Value.ValuesAsString();
                    // Only the first matching field is used, and its value is returned through
                    // ValuesAsString rather than as the raw values.
                    return true;
                }

                //otherwise look for a property on the record
                try
                {
                    // A name that matches no caption falls back to reflection over the Record's
                    // public and non-public instance properties; a missing property throws here,
                    // and returning false lets the runtime binder raise its own error.
                    result = _record.GetType().InvokeMember(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, _record, null);
                    return true;
                }
                catch
                {
                    result = null;
                    return false;
                }
            }

            // With no backing Record, every member read succeeds with null instead of failing.
            result = null;
            return true;
        }

        /// <summary>
        /// Each typed property returns a default (MinValue, null or 0) when there is no backing
        /// Record; Form and Id come back as strings.
        /// </summary>
        public DateTime Created { get { return (_record == null) ? DateTime.MinValue : _record.Created; } }

        public string Form { get { return (_record == null) ? null : _record.Form.ToString(); } }

        public string Id { get { return (_record == null) ? null : _record.Id.ToString(); } }

        public string IP { get { return (_record == null) ? null : _record.IP; } }

        public object MemberKey { get { return (_record == null) ? null : _record.MemberKey; } }

        public Dictionary<Guid, RecordField> RecordFields { get { return (_record == null) ? null : _record.RecordFields; } }

        public Core.Enums.FormState? State { get { return (_record == null) ? null : (Core.Enums.FormState?)_record.State; } }

        public int UmbracoPageId { get { return (_record == null) ? 0 : _record.UmbracoPageId; } }

        public DateTime Updated { get { return (_record == null) ? DateTime.MinValue : _record.Updated; } }
    }

    /// <summary>
    /// Holds DynamicRecord items and can be enumerated with foreach in views; each constructor sets
    /// every item's ownerList to the new list.
    /// </summary>
    public class DynamicRecordList : DynamicObject, System.Collections.IEnumerable
    {
        public IEnumerable<DynamicRecord> Items { get; set; }

        public DynamicRecordList()
        {
            this.Items = new List<DynamicRecord>();
        }

        public DynamicRecordList(IEnumerable<DynamicRecord> items)
        {
            // The input is materialized once with ToList, so the ownerList assignment and later
            // enumerations see the same objects.
            var l = items.ToList();
            l.ForEach(node => node.ownerList = this);
            this.Items = l;
        }
        public DynamicRecordList(IEnumerable<Record> items)
        {
            var l = items.Select(x => new DynamicRecord(x)).ToList();
            l.ForEach(node => node.ownerList = this);
            this.Items = l;
        }

        public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder binder, object[] args, out object result)
        {
            var name = binder.Name;
            // Where takes the predicate string first and its substitution values after it, as in
            // Where("UmbracoPageId == @0", 1234), and returns a new list.
            if (name == "Where")
            {
                var predicate = args.First().ToString();
                var values = args.Skip(1).ToArray();
                result = new DynamicRecordList(this.Where<DynamicRecord>(predicate, values).ToList());
                return true;
            }
            // OrderBy uses only the first argument as the ordering expression, for example
            // "Created descending"; any further arguments are ignored.
            if (name == "OrderBy")
            {
                result = new DynamicRecordList(this.OrderBy<DynamicRecord>(args.First().ToString()).ToList());
                return true;
            }

            // Any other name is tried in turn as a property of the Items object, then as an
            // instance or static method on it, then as an extension method; only a
            // MissingMethodException moves on to the next step.
            try
            {
                result = Items.GetType().InvokeMember(binder.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, Items, args);
                return true;
            }
            catch (MissingMethodException)
            {
                try
                {
                    result = Items.GetType().InvokeMember(binder.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, Items, args);
                    return true;
                }
                catch (MissingMethodException)
                {
                    try
                    {
                        result = ExecuteExtensionMethod(args, name, false);
                        return true;
                    }
                    catch (System.Reflection.TargetInvocationException)
                    {
                        // An extension method that throws is reported as an empty DynamicRecord
                        // rather than as an error.
                        result = new DynamicRecord();
                        return true;
                    }
                    catch
                    {
                        result = null;
                        return false;
                    }
                }
            }
            catch
            {
                result = null;
                return false;
            }
        }

        private object ExecuteExtensionMethod(object[] args, string name, bool argsContainsThis)
        {
            object result = null;

            // The lookup tries IEnumerable<DynamicRecord> before DynamicRecordList, and the first
            // argument passed is either this list or its Items, to match the found method's first
            // parameter type.
            System.Reflection.MethodInfo method = umbraco.MacroEngines.ExtensionMethodFinder.FindExtensionMethod(typeof(IEnumerable<DynamicRecord>), args.ToArray(), name, false);
            if (method == null)
            {
                method = umbraco.MacroEngines.ExtensionMethodFinder.FindExtensionMethod(typeof(DynamicRecordList), args.ToArray(), name, false);
            }

            if (method != null)
            {
                if (method.GetParameters().First().ParameterType == typeof(DynamicRecordList))
                {
                    var getArgs = (new[] { this }).Concat(args);
                    result = method.Invoke(null, getArgs.ToArray());
                }
                else
                {
                    var getArgs = (new[] { this.Items }).Concat(args);
                    result = method.Invoke(null, getArgs.ToArray());
                }
            }
            else
            {
                throw new MissingMethodException();
            }

            if (result != null)
            {
                // Sequence results are wrapped again so calls can keep chaining dynamically on the
                // returned list.
                if (result is IEnumerable<DynamicRecord>)
                {
                    result = new DynamicRecordList((IEnumerable<DynamicRecord>)result);
                }
            }

            return result;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        private System.Linq.IQueryable<T> Where<T>(string predicate, params object[] values)
        {
            // Both callers pass DynamicRecord as T, which matches the cast of the queryable built
            // from Items.
            return System.Linq.Dynamic.DynamicQueryable.Where<T>((IQueryable<T>)this.Items.AsQueryable<DynamicRecord>(), predicate, values);
        }
        private System.Linq.IQueryable<T> OrderBy<T>(string key)
        {
            return System.Linq.Dynamic.DynamicQueryable.OrderBy<T>((IQueryable<T>)this.Items.AsQueryable<DynamicRecord>(), key, new object[] { });
        }

    }
    public class Library
    {
        /// <summary>
        /// Takes the Current item of the core Library result as an XmlNode through IHasXmlNode,
        /// converts it with XmlToRecords, and wraps each record in a DynamicRecord; the other
        /// methods follow the same steps for their own query.
        /// </summary>
        public static DynamicRecordList GetApprovedRecordsFromPage(int pageId)
        {
            return new DynamicRecordList(Umbraco.Forms.Data.XmlHelper.XmlToRecords(((System.Xml.IHasXmlNode)Umbraco.Forms.Library.GetApprovedRecordsFromPage(pageId).Current).GetNode()));
        }

        public static DynamicRecordList GetApprovedRecordsFromFormOnPage(int pageId, string formId)
        {
            return new DynamicRecordList(Umbraco.Forms.Data.XmlHelper.XmlToRecords(((System.Xml.IHasXmlNode)Umbraco.Forms.Library.GetApprovedRecordsFromFormOnPage(pageId, formId).Current).GetNode()));
        }

        public static DynamicRecordList GetRecordsFromPage(int pageId)
        {
            return new DynamicRecordList(Umbraco.Forms.Data.XmlHelper.XmlToRecords(((System.Xml.IHasXmlNode)Umbraco.Forms.Library.GetRecordsFromPage(pageId).Current).GetNode()));
        }

        public static DynamicRecordList GetRecordsFromFormOnPage(int pageId, string formId)
        {
            return new DynamicRecordList(Umbraco.Forms.Data.XmlHelper.XmlToRecords(((System.Xml.IHasXmlNode)Umbraco.Forms.Library.GetRecordsFromFormOnPage(pageId, formId).Current).GetNode()));
        }

        public static DynamicRecordList GetRecordsFromForm(string formId)
        {
            return new DynamicRecordList(Umbraco.Forms.Data.XmlHelper.XmlToRecords(((System.Xml.IHasXmlNode)Umbraco.Forms.Library.GetRecordsFromForm(formId).Current).GetNode()));
        }
    }
}
