using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using umbraco;
using Form = Umbraco.Forms.Core.Form;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.UI.Pages;


namespace Umbraco.Forms.UI.Dialogs
{
    public partial class formPickerDialog : ContourBasePage
    {
        protected umbraco.uicontrols.Pane dummy;

        protected System.Web.UI.WebControls.Repeater Repeater1;
        /// <summary>
        /// On the first request only, lists the forms the current user has access to. On postback
        /// the repeater relies on view state.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!this.IsPostBack)
            {
                FormStorage cs = new FormStorage();
                List<Form> forms = new List<Form>();
                foreach (Form f in cs.GetAllForms(false))
                {
                    if (Security.HasAccessToForm(f.Id)) forms.Add(f);
                }
                this.Repeater1.DataSource = forms;
                this.Repeater1.DataBind();
                cs.Dispose();
            }
        }

        /// <summary>
        /// Builds a summary of field captions. Up to four fields are all listed: three give "A ,B
        /// and C", one gives "A", none gives "". Beyond four, the first four are listed and the
        /// rest counted in words: five fields give "A ,B ,C ,D and one additional field", fourteen
        /// give "... and ten additional fields", and fifteen or more give "... and a lot more".
        /// </summary>
        public string getFormFields(Form f)
        {
            string[] numberWords = { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };

            //We always show three, plus the amount of forms, or report back that there is plenty of fields
            string strFields = "";
            if (f.AllFields.Count <= 4)
            {
                int n = 1;
                foreach (Field fld in f.AllFields)
                {
                    strFields += fld.Caption;
                    if (n == f.AllFields.Count - 1)
                    {
                        strFields += " and ";
                    }
                    //If n is not the last record, we simply comma separate it
                    else if (n < f.AllFields.Count)
                    {
                        strFields += " ,";
                    }
                    n++;
                }
            }

            else
            {
                for (int i = 0; i < 3; i++)
                {
                    strFields += f.AllFields[i].Caption + " ,";
                }

                //after the third we add the four, and a correct comma separator
                strFields += f.AllFields[3].Caption + " and ";

                //We only have 10 numberWords, so returning any more fields if the case might make us throw an exception.
                if (f.AllFields.Count > 14)
                {
                    strFields += "a lot more";
                }
                else
                {

                    //create a "and six additional field", "and x additional fields" text phrase
                    strFields += numberWords[f.AllFields.Count - 5] + " additional field";
                    // The word is singular only when exactly one field remains beyond the first
                    // four.
                    if (f.AllFields.Count - 4 != 1)
                        strFields += "s";
                }
            }

            return strFields;
        }
    }
}
