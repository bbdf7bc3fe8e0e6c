using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Umbraco.Forms.Core.Providers.FieldPreValueSourceTypes
{
    /// <summary>Type of the default prevalue source ("no source"): the values kept on the field itself
    /// (009 editPrevalues, EditForm name it by Guid).</summary>
    public class FieldPreValues : FieldPreValueSourceType, IFieldPreValueCrudSupport
    {
        /// <summary>The field each handed-out value was read from, so that DeleteValue takes it off that field.</summary>
        private static readonly ConditionalWeakTable<PreValue, Field> Owners = new ConditionalWeakTable<PreValue, Field>();

        public FieldPreValues()
        {
            Id = new Guid("cc9f9b2a-a746-11de-9e17-681b56d89593");
            Name = "None";
            Description = "Values entered on the field";
        }

        /// <summary>A copy of the field's list, so that values can be deleted while the caller goes through it.</summary>
        public override List<PreValue> GetPreValues(Field field)
        {
            if (field == null || field.PreValues == null) return new List<PreValue>();
            foreach (var value in field.PreValues) Owners.GetValue(value, v => field);
            return field.PreValues.ToList();
        }

        public override List<Exception> ValidateSettings() { return new List<Exception>(); }

        /// <summary>Takes the value off its field; the designer then saves the field.</summary>
        public void DeleteValue(PreValue value)
        {
            Field field;
            if (Owners.TryGetValue(value, out field)) field.PreValues.Remove(value);
        }
    }
}
