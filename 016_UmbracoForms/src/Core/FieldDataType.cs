namespace Umbraco.Forms.Core
{
    /// <summary>Field types use Text/LongString/Integer/Date/Boolean; data source fields String/Int/Date/Bool/Attachment.</summary>
    public enum FieldDataType
    {
        String, LongString, Integer, Date, Bit, Text, Boolean, Int, Bool, Attachment
    }
}
