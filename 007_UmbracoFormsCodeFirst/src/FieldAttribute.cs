/*
 * Marks a property as one form field and carries its page, fieldset, field type, validation,
 * prevalues, extra settings and display condition. The constructor fills defaults, so an attribute
 * given only page and fieldset describes an optional text field with empty strings and a disabled
 * condition set to show on any rule.
 */
using System;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers.FieldTypes;

namespace Umbraco.Forms.CodeFirst
{
    /// <summary>
    /// AllowMultiple false allows at most one field description per property, and Inherited false
    /// keeps it from applying to overriding properties in derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FieldAttribute : Attribute
    {
        /// <summary>
        /// Page and fieldset are typed object, so any value is accepted; trailing string arguments
        /// are gathered into additionalSettings.
        /// </summary>
        public FieldAttribute(object page, object fieldset, params string[] additionalSettings)
        {
            Page = page;
            Fieldset = fieldset;
            Type = typeof(Textfield);
            Mandatory = false;
            DefaultValue = String.Empty;
            InvalidErrorMessage = String.Empty;
            RequiredErrorMessage = String.Empty;
            Regex = String.Empty;
            Tooltip = String.Empty;
            AdditionalSettings = additionalSettings;
            PrevalueSource = String.Empty;
            EnableCondition = false;
            ConditionActionType = FieldConditionActionType.Show;
            ConditionLogicType = FieldConditionLogicType.Any;
        }

        public Type Type { get; set; }

        public object Page { get; set; }

        public object Fieldset { get; set; }

        /// <summary>
        /// Caption and Prevalues are not set by the constructor, so they stay null unless assigned
        /// in the attribute usage.
        /// </summary>
        public string Caption { get; set; }

        public bool Mandatory { get; set; }

        public string Regex { get; set; }

        public string InvalidErrorMessage { get; set; }

        public string Tooltip { get; set; }

        public string RequiredErrorMessage { get; set; }

        public string DefaultValue { get; set; }

        public string[] Prevalues { get; set; }

        public string[] AdditionalSettings { get; set; }

        public string PrevalueSource { get; set; }

        public bool EnableCondition { get; set; }

        public FieldConditionActionType ConditionActionType { get; set; }

        public FieldConditionLogicType ConditionLogicType { get; set; }
    }
}
