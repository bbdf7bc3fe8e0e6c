/*
 * Lets a stored record be read dynamically. A member name is first matched against field captions,
 * and the field's values come back as a string. Otherwise the name falls through to a property of
 * the record read by reflection. The typed properties give defaults instead of failing when no
 * record is wrapped.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace Umbraco.Forms.Core.DynamicObjects
{
    public class DynamicRecord : DynamicObject
    {
        private Record _record;

        internal DynamicRecordList ownerList;

        public DynamicRecord(Record record)
        {
            _record = record;
        }

        /// <summary>
        /// Leaves _record null, so the typed properties return their defaults and dynamic reads
        /// yield null. HasField and GetField would throw on a null record.
        /// </summary>
        public DynamicRecord()
        {}

        public bool HasField(string caption)
        {
            return _record.RecordFields.Any(f => f.Value.Field.Caption == caption);
        }

        public bool HasField(Guid fieldId)
        {
           return _record.RecordFields.Any(f => f.Value.Field.Id == fieldId);
        }

        public RecordField GetField(string caption)
        {
            // First throws when no field has this caption, so call HasField beforehand. With
            // duplicate captions, the first match in dictionary order wins.
            return _record.RecordFields.Where(f => f.Value.Field.Caption == caption).First().Value;
        }

        public RecordField GetField(Guid fieldId)
        {
            return _record.RecordFields.Where(f => f.Value.Field.Id == fieldId).First().Value;
        }

        /// <summary>
        /// Field captions take precedence over the record's own properties. For example, a field
        /// captioned "IP" hides the record's IP property in dynamic reads.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_record != null)
            {
                if (_record.RecordFields.Any(f => f.Value.Field.Caption == binder.Name))
                {
                    result = _record.RecordFields.Where(f => f.Value.Field.Caption == binder.Name).First().Value.ValuesAsString();
                    return true;
                }
                else
                {
                    try
                    {
                        // Looks for a public or non-public instance property named like the
                        // member. Any failure, including no such property, is caught and reported
                        // as an unbound member.
                        result = _record.GetType().InvokeMember(binder.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty, null, _record, null);
                        return true;
                    }
                    catch
                    {
                        result = null;
                        return false;
                    }
                }
            }
            // With no record, every member name binds and reads as null instead of raising a
            // binder error.
            result = null;
            return true;
        }

        public DateTime Created
        {
            get
            {
                if (this._record == null) { return DateTime.MinValue; }
                return this._record.Created;
            }
        }

        public string Form
        {
            get
            {
                if (this._record == null) { return null; }
                return this._record.Form.ToString();
            }
        }

        public string Id
        {
            get
            {
                if (this._record == null) { return null; }
                return this._record.Id.ToString();
            }
        }

        public string IP
        {
            get
            {
                if (this._record == null) { return null; }
                return this._record.IP;
            }
        }

        public object MemberKey
        {
            get
            {
                if (this._record == null) { return null; }
                return this._record.MemberKey;
            }
        }

        public Dictionary<Guid, RecordField> RecordFields
        {
            get
            {
                if (this._record == null) { return null; }
                return this._record.RecordFields;
            }
        }

        public Enums.FormState? State
        {
            get
            {
                if (this._record == null) { return null; }
                return this._record.State;
            }
        }

        public string UmbracoPageId
        {
            get
            {
                // Unlike the other properties, this one falls back to the string "0" instead of
                // null when no record is wrapped.
                if (this._record == null) { return "0"; }
                return this._record.UmbracoPageId.ToString();
            }
        }

        public DateTime Updated
        {
            get
            {
                if (this._record == null) { return DateTime.MinValue; }
                return this._record.Updated;
            }
        }
    }
}
