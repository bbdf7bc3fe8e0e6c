/*
 * Defines the form picker property editor, which is also flagged as a parameter editor, together
 * with its model. The model's Value holds the picked form as a string and is rendered through an
 * embedded view. GetFormFields builds a short readable summary of a form's field captions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Cms.Web.Model.BackOffice.ParameterEditors;
using Umbraco.Cms.Web.Model.BackOffice.PropertyEditors;
using Umbraco.Framework.Dashboarding.Model;
using Umbraco.Forms.MVC.ParameterEditors.FormPicker;
using Umbraco.Cms.Web.EmbeddedViewEngine;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.MVC.PropertyEditors.FormPicker
{
    [PropertyEditor("F8FDF40E-E4A4-4CA2-B44D-B7BFD450F337", "FormPicker", "Form picker", IsParameterEditor = true)]
    public class FormPickerEditor : PropertyEditor<FormPickerEditorModel>
    {
        public override FormPickerEditorModel CreateEditorModel()
        {
            return new FormPickerEditorModel();
        }
    }

    [EmbeddedView("Umbraco.Forms.MVC.PropertyEditors.FormPicker.Views.FormPickerEditor.cshtml", "Umbraco.Forms.MVC")]
    public class FormPickerEditorModel : EditorModel
    {
        /// <summary>
        /// The label is hidden, and an empty string stays empty instead of becoming null on
        /// binding.
        /// </summary>
        [ShowLabel(false)]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Value { get; set; }
        public string GetFormFields(Guid id)
        {
            FormStorage fs = new FormStorage();
            var myForm = fs.GetForm(id);
            fs.Dispose();
            var numbers = new[] { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };
            var returnString = string.Empty;

            // With four fields or fewer, captions are joined by " ," with " and " before the last
            // one. For A, B and C this gives "A ,B and C", and a form with no fields gives an
            // empty string.
            if (myForm.AllFields.Count <=4)
            {
                var count = 1;
                foreach (var field in myForm.AllFields)
                {
                    returnString += field.Caption;
                    if (count == myForm.AllFields.Count - 1)
                    {
                        returnString += " and ";
                    }
                    else if(count < myForm.AllFields.Count)
                    {
                        returnString += " ,";
                    }
                    count++;
                }
            }
            else
            {
                // With more than four fields, the first four captions are listed and the rest are
                // counted in words. Seven fields give "A ,B ,C ,D and three additional fields",
                // and five fields give "one additional field" with no trailing s.
                for (var i = 0; i < 3; i++)
                {
                    returnString += myForm.AllFields[i].Caption + " ,";
                }
                returnString += myForm.AllFields[3].Caption + " and ";

                // The words array covers one to ten extra fields, so above fourteen fields a fixed
                // phrase replaces the count.
                if (myForm.AllFields.Count > 14)
                {
                    returnString += " and a lot more";
                }
                else
                {
                    returnString += numbers[myForm.AllFields.Count - 5] + " additional field";
                    if (myForm.AllFields.Count - 4 != 1)
                    {
                        returnString += "s";
                    }
                }
            }
            return returnString;
        }
    }
}
