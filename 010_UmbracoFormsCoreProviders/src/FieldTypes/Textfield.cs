using System;

namespace Umbraco.Forms.Core.Providers.FieldTypes
{
    /// <summary>A single-line text box; the default field type of text and number fields (009 Config, 007 FieldAttribute).</summary>
    public class Textfield : FieldType
    {
        public Textfield()
        {
            Id = new Guid("3F92E01B-29E2-4a30-BF33-9DF5580ED52C");
            Name = "Textfield";
            Description = "Renders a html input fieldKey";
            DataType = FieldDataType.Text;
        }
    }
}
