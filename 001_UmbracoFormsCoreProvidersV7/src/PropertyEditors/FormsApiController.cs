/*
 * Serves an API for a property editor that lists stored forms as light models carrying id, name
 * and a readable phrase describing the fields. GetAll reads the forms from storage, maps each one,
 * builds its phrase through GetFormFields and disposes the storage before returning.
 */
using System;
using System.Collections.Generic;

using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;
using FormStorage = Umbraco.Forms.Data.Storage.FormStorage;

namespace Umbraco.Forms.Core.Providers.V7.PropertyEditors
{
    [PluginController("Contour")]
    public class FormsApiController : UmbracoApiController
    {
        /// <summary>
        /// Gets all forms.
        /// </summary>
        public IEnumerable<Models.Form> GetAll()
        {
            var list = new List<Models.Form>();
            var store = new FormStorage();

            foreach (var storedForm in store.GetAllForms(false))
            {
                var form = new Models.Form();
                form.Id = storedForm.Id;
                form.Name = storedForm.Name;
                form.Fields = GetFormFields(storedForm);

                list.Add(form);
            }

            store.Dispose();

            return list;
        }

        /// <summary>
        /// Gets the form fields.
        /// </summary>
        /// <param name="form">The form.</param>
        string GetFormFields(Umbraco.Forms.Core.Form form)
        {
            string[] numberWords =
                {
                    "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
                    "ten"
                };
            var s = string.Empty;

            // Up to four fields are all named: captions A, B, C give "A ,B and C", one field gives
            // its caption alone, and no fields give an empty string.
            if (form.AllFields.Count <= 4)
            {
                var i = 1;

                foreach (var field in form.AllFields)
                {
                    s += field.Caption;

                    // The counter starts at 1, so " and " follows the second-to-last caption, " ,"
                    // follows earlier ones, and nothing follows the last.
                    if (i == form.AllFields.Count - 1)
                        s += " and ";
                    else
                    {
                        if (i < form.AllFields.Count)
                            s += " ,";
                    }

                    i++;
                }
            }
            else
            {
                var i = 0;

                while (i < 3)
                {
                    s += form.AllFields[i].Caption + " ,";
                    i++;
                }

                s += form.AllFields[3].Caption + " and ";

                if (form.AllFields.Count > 14)
                    s += "a lot more"; // " and " is already added above
                else
                {
                    // The extra count is spelled out, with 5 fields using word 0 ("one additional
                    // field") and 14 using word 9 ("ten additional fields"). Above 14, "a lot
                    // more" is used instead.
                    s += numberWords[form.AllFields.Count - 4 - 1] + " additional field";

                    if (form.AllFields.Count - 4 != 1)
                        s += "s";
                }
            }

            return s;
        }
    }
}
