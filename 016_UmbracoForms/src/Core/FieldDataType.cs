namespace Umbraco.Forms.Core
{
    /// <summary>One enum under the callers' two spellings (field types: Text/LongString/Integer/Date/Boolean;
    /// data sources: String/Int/Date/Bool/Attachment).</summary>
    public enum FieldDataType
    {
        String = 0, Text = 0, LongString = 1, Integer = 2, Int = 2, DateTime = 3, Date = 3, Bit = 4, Boolean = 4, Bool = 4, Attachment = 5
    }
}
