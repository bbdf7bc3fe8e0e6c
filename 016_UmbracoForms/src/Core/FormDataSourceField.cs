/*
 * Describes one column of a data source (its .NET type, key, null and length flags, and prevalue
 * lookup) and maps that type onto a form field data type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Umbraco.Forms.Core
{
    /// <summary>A field of a data source (its member list is IFormDataSourceField).</summary>
    [Serializable]
    public class FormDataSourceField : IFormDataSourceField
    {
        public object Key { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }

        public FieldDataType FieldDataType
        {
            get
            {
                // Checks run in order: bool, DateTime, then the five numeric types. Decimal and
                // double are among them, so they map to Int. Next, byte[] or any Stream type
                // becomes Attachment. Everything else, such as float, Guid or a null Type, is
                // String.
                if (IsBoolean) return FieldDataType.Bool;
                if (IsDateTime) return FieldDataType.Date;
                if (IsNumeric) return FieldDataType.Int;
                if (Type == typeof(byte[]) || (Type != null && typeof(Stream).IsAssignableFrom(Type))) return FieldDataType.Attachment;
                return FieldDataType.String;
            }
        }

        public bool IsBoolean { get { return Type == typeof(bool); } }
        public bool IsDateTime { get { return Type == typeof(DateTime); } }
        public bool IsNumeric { get { return Type == typeof(int) || Type == typeof(long) || Type == typeof(short) || Type == typeof(decimal) || Type == typeof(double); } }
        /// <summary>
        /// A null Type counts as a string, matching the fallback in FieldDataType.
        /// </summary>
        public bool IsString { get { return Type == null || Type == typeof(string); } }
        public bool AutoIncrement { get; set; }
        public bool IsForeignKey { get; set; }
        public bool IsMandatory { get; set; }
        public bool AllowNulls { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsProtected { get; set; }
        public int MaxLength { get; set; }
        public int Position { get; set; }
        public string PrevalueKeyField { get; set; }
        public string PrevalueSource { get; set; }
        public string PrevalueValueField { get; set; }
        public List<string> AvailablePrevalueValueFields { get; set; } = new List<string>();

        public static FormDataSourceField Create()
        {
            // New fields default to the string type.
            return new FormDataSourceField { Type = typeof(string) };
        }
    }
}
