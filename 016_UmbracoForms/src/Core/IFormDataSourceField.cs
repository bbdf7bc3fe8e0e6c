/*
 * Internal contract, since it has no access modifier, for one field of a form data source. It
 * covers key, position, length and flags for primary key, foreign key, mandatory, nulls and
 * auto-increment. It also holds the prevalue source and field names and a list of available
 * prevalue value fields. The data type and the IsBoolean, IsDateTime, IsNumeric and IsString
 * checks are read-only here, so implementations supply them.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core
{
    interface IFormDataSourceField
    {
        bool AutoIncrement { get; set; }
        Type Type { get; set; }
        FieldDataType FieldDataType { get; }
        bool IsBoolean { get; }
        bool IsDateTime { get; }
        bool IsForeignKey { get; set; }
        bool IsMandatory { get; set; }
        bool AllowNulls { get; set; }
        bool IsNumeric { get; }
        bool IsPrimaryKey { get; set; }
        bool IsProtected { get; set; }
        bool IsString { get; }
        object Key { get; set; }
        int MaxLength { get; set; }
        int Position { get; set; }
        string Name { get; set; }
        string PrevalueKeyField { get; set; }
        string PrevalueSource { get; set; }
        string PrevalueValueField { get; set; }
        List<string> AvailablePrevalueValueFields { get; set; }
    }
}
