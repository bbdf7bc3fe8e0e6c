/*
 * Default settings for new forms. Each property has a built-in value that configuration entries
 * named after the property can override. Save writes the settings back, and Set copies them onto a
 * Form. Form.Create calls GetDefault and then Set.
 */
using System;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    /// <summary>The default settings of new forms, kept in the forms config file.</summary>
    [Serializable]
    public class FormSettings : IFormSettings
    {
        public bool DisableStylesheet { get; set; }
        public bool HideFieldValidationLabels { get; set; }
        public string Indicator { get; set; } = "*";
        public string InvalidErrorMessage { get; set; } = "Please provide a valid value for {0}";
        public bool ManualApprove { get; set; }
        public FormFieldIndication MarkFieldsIndicator { get; set; } = FormFieldIndication.MandatoryOnly;
        public string MessageOnSubmit { get; set; } = "Thank you";
        public string RequiredErrorMessage { get; set; } = "Please provide a value for {0}";
        public bool ShowValidationSummary { get; set; }
        public bool StoreRecordsLocally { get; set; } = true;
        public string AutocompleteAttribute { get; set; } = "";

        public bool Save()
        {
            // Returns the result of the configuration save.
            return Configuration.SaveDefaultFormSettings(this);
        }

        /// <summary>Copies these defaults onto the form.</summary>
        public Form Set(Form form)
        {
            // Ten settings are copied, overwriting the form's values; AutocompleteAttribute has no
            // counterpart on Form and is left out.
            form.DisableDefaultStylesheet = DisableStylesheet;
            form.HideFieldValidation = HideFieldValidationLabels;
            form.Indicator = Indicator;
            form.InvalidErrorMessage = InvalidErrorMessage;
            form.ManualApproval = ManualApprove;
            form.FieldIndicationType = MarkFieldsIndicator;
            form.MessageOnSubmit = MessageOnSubmit;
            form.RequiredErrorMessage = RequiredErrorMessage;
            form.ShowValidationSummary = ShowValidationSummary;
            form.StoreRecordsLocally = StoreRecordsLocally;
            return form;
        }

        /// <summary>The defaults from the config file (setting keys "FormSettings.&lt;property&gt;"); built-in values where absent.</summary>
        public static FormSettings GetDefault()
        {
            var settings = new FormSettings();
            // Every public property is read, AutocompleteAttribute included, under the key
            // FormSettingsPrefix plus its name.
            foreach (var prop in typeof(FormSettings).GetProperties())
            {
                var value = Configuration.GetSetting(Configuration.FormSettingsPrefix + prop.Name);
                // An empty value keeps the built-in default.
                if (value == "" || !prop.CanWrite) continue;
                // Enums parse by name or number; other types go through Convert.ChangeType with
                // the current culture, so "true" sets a bool. An unparsable value throws and stops
                // the load.
                prop.SetValue(settings, prop.PropertyType.IsEnum ? Enum.Parse(prop.PropertyType, value) : Convert.ChangeType(value, prop.PropertyType), null);
            }
            return settings;
        }
    }
}
