/*
 * Wraps a form record so that Razor or other dynamic code can read its field values as properties,
 * such as record.FirstName. Dynamic member access first looks for a field whose cleaned caption
 * matches the member name. If none matches, it falls back to reading a property of the same name
 * from the underlying Record by reflection. The strongly typed properties and the field lookup
 * helpers read the wrapped record directly, and the typed properties return default values when no
 * record is wrapped.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using Umbraco.Core.Logging;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Mvc.DynamicObjects
{
    public class DynamicRecord : DynamicObject
    {
        Record _record;

        internal DynamicRecordList ownerList;

        public DynamicRecord(Record record){
            _record = record;
        }
        /// <summary>
        /// This constructor leaves _record null, so every typed property returns its default and
        /// dynamic member access yields null.
        /// </summary>
        public DynamicRecord()
        {
        }

        /// <summary>
        /// The caption comparison here is exact and case-sensitive, unlike the cleaned,
        /// case-insensitive match that dynamic access uses.
        /// </summary>
        public bool HasField(string caption)
        {
            return _record.RecordFields.Any(f => f.Value.Field.Caption == caption);
        }

        public bool HasField(System.Guid fieldId)
        {
            return _record.RecordFields.Any(f => f.Value.Field.Id == fieldId);
        }

        /// <summary>
        /// First throws InvalidOperationException when no field has this caption, so callers can
        /// check with HasField beforehand. When captions repeat, the first match in dictionary
        /// order wins.
        /// </summary>
        public RecordField GetField(string caption)
        {
            return _record.RecordFields.Where(f => f.Value.Field.Caption == caption).First().Value;
        }

        public RecordField GetField(System.Guid fieldId)
        {
            return _record.RecordFields.Where(f => f.Value.Field.Id == fieldId).First().Value;
        }

        /// <summary>
        /// Returning true even when nothing is found means an unknown member gives null instead of
        /// a RuntimeBinderException.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var name = binder.Name;
            
            if (this._record != null)
            {
                // Strips every character except ASCII letters, digits and hyphens before the
                // lowercase comparison. For example, the caption "First Name!" becomes
                // "firstname", which matches a binder name of FirstName or firstName.
                Regex Cleanregex = new Regex("[^a-zA-Z0-9-]");
                //First - Try to find field within record    
                if (_record.RecordFields.Any(f => Cleanregex.Replace(f.Value.Field.Caption, "").ToLower() == name.ToLower()))
                {
                    // This repeats the predicate from the Any check, so it takes the first field
                    // that passed that check.
                    result = _record.RecordFields.First(f => Cleanregex.Replace(f.Value.Field.Caption, "").ToLower() == name.ToLower()).Value.ValuesAsString(true);
                    return true;
                }

                //Fallback - It might be a property on the object???
                try{
				// Reflection also reaches non-public instance properties of Record. A name with no
				// matching property throws an exception, which is caught below.
				result = _record.GetType().InvokeMember(
					binder.Name,
					System.Reflection.BindingFlags.GetProperty |
					System.Reflection.BindingFlags.Instance |
					System.Reflection.BindingFlags.Public |
					System.Reflection.BindingFlags.NonPublic,
					null, _record, null
				);
                return true;
                }
                catch (System.Exception ex){
                    // The exception is only logged. Control then falls through to return null
                    // rather than failing the dynamic call.
                    LogHelper.Error<DynamicRecord>("", ex);
                }
            }
            result = null;
            return true;
        }

        /// <summary>
        /// DateTime.MinValue stands in for "no record" because DateTime cannot be null.
        /// </summary>
        public System.DateTime Created
        {
            get
            {
                return (
                    _record == null ?
                        System.DateTime.MinValue :
                        _record.Created
                    );
            }
        }

        public string Form
        {
            get
            {
                return (
                    _record == null ?
                        null :
                        _record.Form.ToString()
                    );
            }
        }

        public string Id
        {
            get
            {
                return (
                    _record == null ?
                        null :
                        _record.Id.ToString()
                    );
            }
        }

        public string IP
        {
            get
            {
                return (
                    _record == null ?
                        null :
                        _record.IP
                    );
            }
        }

        public object MemberKey
        {
            get
            {
                return (
                    _record == null ?
                        null :
                        _record.MemberKey
                    );
            }
        }

        public Dictionary<System.Guid, RecordField> RecordFields
        {
            get
            {
                return (
                    _record == null ?
                        null :
                        _record.RecordFields
                    );
            }
        }

        /// <summary>
        /// The property is nullable so that a missing record returns null instead of any real
        /// FormState value.
        /// </summary>
        public FormState? State
        {
            get
            {
                return (
                    _record == null ?
                        (FormState?)null :
                        _record.State
                    );
            }
        }

        /// <summary>
        /// A missing record is reported as page id 0.
        /// </summary>
        public int UmbracoPageId
        {
            get
            {
                return (
                    _record == null ?
                        0 :
                        _record.UmbracoPageId
                    );
            }
        }

        public System.DateTime Updated
        {
            get
            {
                return (
                    _record == null ?
                        System.DateTime.MinValue :
                        _record.Updated
                    );
            }
        }
    }
}
