/*
 * View models for field settings and form fields. FieldViewModel wraps a Field with its error
 * messages and record values, and it computes prevalues on demand.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.MVC.Models
{
    public class FieldSettingTypeViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public List<string> Prevalues { get; set; }
        public Form Form { get; set; }
    }

    public class FieldViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Field Field { get; set; }
        public string RequiredErrorMessage { get; set; }
        public string InvalidErrorMessage { get; set; }
        public List<object> RecordValues { get; set; }

        /// <summary>
        /// Asks the field's prevalue source type for values on every read. With no source it
        /// returns a new empty list rather than null. Field must be set.
        /// </summary>
        public List<PreValue> PreValues
        {
            get
            {
                if (this.Field.PreValueSource != null)
                {
                    return this.Field.PreValueSource.Type.GetPreValues(this.Field);
                }
                else
                {
                    return new List<PreValue>();
                }
            }
        }
    }
}
