using System;
using System.Collections.Generic;

namespace Umbraco.Forms.Core.Providers.FieldPreValueSourceTypes
{
    /// <summary>Type of the default prevalue source ("no source"): the values kept on the field itself
    /// (009 editPrevalues, EditForm name it by Guid).</summary>
    public class FieldPreValues : FieldPreValueSourceType, IFieldPreValueCrudSupport
    {
        public FieldPreValues()
        {
            Id = new Guid("cc9f9b2a-a746-11de-9e17-681b56d89593");
            Name = "None";
            Description = "Values entered on the field";
        }

        public override List<PreValue> GetPreValues(Field field)
        {
            return field != null && field.PreValues != null ? field.PreValues : new List<PreValue>();
        }

        public override List<Exception> ValidateSettings() { return new List<Exception>(); }

        /// <summary>The values live on the field, which the designer saves; nothing to delete here.</summary>
        public void DeleteValue(PreValue value) { }
    }
}
