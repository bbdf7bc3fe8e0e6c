using System;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A date entered in a text box; the default field type of date fields (009 Config).</summary>
    public class DatePicker : FieldType
    {
        public DatePicker()
        {
            Id = new Guid("F8B4C3B8-AF28-11DE-9DD8-EF5956D89593");
            Name = "Date";
            Description = "Renders a date picker";
            DataType = FieldDataType.Date;
        }
    }
}
