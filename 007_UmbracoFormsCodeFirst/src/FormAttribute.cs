using System;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.CodeFirst
{
    /// <summary>
    /// Forms that are marked with the FormAttribute will by default show up under the Forms section in the CMS backoffice
    /// The FormAttribute also contains a lot of form settings that can be used to configure how the form behaves on the site, from after submit behavior to styling to approvals
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class FormAttribute : Attribute
    {
        /// <summary>
        /// Creates the attribute with default settings for the named form
        /// </summary>
        /// <param name="name"></param>
        public FormAttribute(string name)
        {
            // These are only defaults: named arguments on the attribute are applied after this
            // constructor runs, so they override any value set here. Name is stored as given, with
            // no check for null or empty. Id is not set here and stays null unless supplied.
            this.Name = name;
            this.ManualApproval = false;
            this.DisableDefaultStylesheet = false;
            this.FieldIndicationType = FormFieldIndication.NoIndicator;
            // An empty indicator matches the NoIndicator default above.
            this.Indicator = string.Empty;
            // The {0} placeholder receives the field name, so a replacement message should keep it
            // if the name is to appear.
            this.RequiredErrorMessage = "{0} is mandatory";
            this.InvalidErrorMessage = "{0} is not valid";
            this.ShowValidationSummary = false;
            this.HideFieldValidationLabels = false;
            // This is non-empty by default. Per the property's summary, an empty message makes the
            // form reload instead.
            this.MessageOnSubmit = "Thank you";
            // No redirect page or XPath target is set by default.
            this.SendToPage = string.Empty;
            this.XPathOnSubmit = string.Empty;
            // Storing submissions locally is the only switch that is on by default.
            this.StoreRecordsLocally = true;
        }
        /// <summary>
        /// The name of the form
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Indicates if newly submitted records will need to be approved before they become visible
        /// </summary>
        public bool ManualApproval { get; set; }
        /// <summary>
        /// Will disable the default form stylesheet on the form controller
        /// </summary>
        public bool DisableDefaultStylesheet { get; set; }
        /// <summary>
        /// Indicates how the form marks its mandatory or optional fields
        /// </summary>
        public FormFieldIndication FieldIndicationType { get; set; }
        /// <summary>
        /// Set to the character that you would like the Indication field to have (the field that indicates that a form field in mandatory)
        /// </summary>
        public string Indicator { get; set; }
        /// <summary>
        /// Error Message for mandatory fields. {0} will indicator where to place the field name of the field that has the error.
        /// </summary>
        public string RequiredErrorMessage { get; set; }
        /// <summary>
        /// Error Message for invalid fields. {0} will indicator where to place the field name of the field that has the error.
        /// </summary>
        public string InvalidErrorMessage { get; set; }
        /// <summary>
        /// Indicates if a general validation summary should be displayed for the form
        /// </summary>
        public bool ShowValidationSummary { get; set; }
        /// <summary>
        /// Indicates if form field validation labels should be hidden for the form
        /// </summary>
        public bool HideFieldValidationLabels { get; set; }
        /// <summary>
        /// The message that will be displayed to the user when the form is submitted. Leave it empty if you want the form to reload.
        /// </summary>
        public string MessageOnSubmit { get; set; }
        /// <summary>
        /// The url of the page that the user will be redirected to after the form has been submitted
        /// </summary>
        public string SendToPage { get; set; }
        /// <summary>
        /// An Xpath expression that points to a location in the site to return the user to after the form has been submitted. 
        /// </summary>
        public string XPathOnSubmit { get; set; }
        /// <summary>
        /// Indicates if records submitted by users should be stored locally in the database
        /// </summary>
        public bool StoreRecordsLocally { get; set; }
        /// <summary>
        /// Allows to set a specific guid for the form
        /// </summary>
        public string Id { get; set; }
    }
}
