/*
 * Imports a form from an uploaded XML file in two steps. submit_Click saves the upload under the
 * storage directory with a random name and keeps that path in the hidden tempFile field. It then
 * parses the file and shows the form's name and a short field list in the Confirm panel.
 * import_Click reads the hidden field back, resolves it through GetTempFilePath, parses the file
 * again and imports it, then shows the done panel.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using umbraco;
using umbraco.cms.presentation.Trees;
using umbraco.IO;
using umbraco.BasePages;
using System.Xml;
using umbraco.cms.businesslogic;
using umbraco.cms.presentation;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data;
using Umbraco.Forms.UI.Pages;

namespace Umbraco.Forms.UI.Dialogs
{
    public partial class importForm : ContourBasePage
    {
        protected System.Web.UI.HtmlControls.HtmlInputHidden tempFile;
        protected System.Web.UI.WebControls.Literal FeedBackMessage;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Panel Wizard;
        protected System.Web.UI.HtmlControls.HtmlInputFile documentTypeFile;
        protected System.Web.UI.WebControls.Button submit;
        protected System.Web.UI.WebControls.Panel Confirm;
        protected System.Web.UI.WebControls.Literal name;
        protected System.Web.UI.WebControls.Literal fields;
        protected System.Web.UI.WebControls.Button import;
        protected System.Web.UI.WebControls.Panel done;
        protected System.Web.UI.WebControls.Literal nameConfirm;
        /// <summary>
        /// Set only inside submit_Click. Because each request gets a new page object, the path
        /// reaches import_Click through the hidden field instead.
        /// </summary>
        private string tempFileName = "";

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void import_Click(object sender, EventArgs e)
        {
            XmlDocument xd = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // while loading.
            xd.XmlResolver = null;
            xd.Load(GetTempFilePath(tempFile.Value));

            // Called with true here and with false in submit_Click, where the result is only
            // displayed.
            var form = ImportExportHelper.ImportFormFromXml(xd, true, "");

            // A Literal writes its text as-is, so names are HTML-encoded first.
            nameConfirm.Text = HttpUtility.HtmlEncode(form.Name);
            Wizard.Visible = false;
            Confirm.Visible = false;
            done.Visible = true;
        }

        /// <summary>
        /// Keeps only the file name part of value and places it in the storage directory, so
        /// a/b/x.ucf resolves to x.ucf in that directory. A resolved path outside that directory
        /// raises HTTP 400.
        /// </summary>
        private string GetTempFilePath(string value)
        {
            // The trailing separator makes the prefix test exact. Without it, a sibling directory
            // whose name starts with the storage directory's name would also pass.
            string baseDir = Path.GetFullPath(Server.MapPath(GlobalSettings.StorageDirectory)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Server.MapPath(GlobalSettings.StorageDirectory + Path.DirectorySeparatorChar + Path.GetFileName(value ?? "")));
            // The comparison ignores case.
            if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new HttpException(400, "Invalid file");
            return path;
        }

        protected void submit_Click(object sender, EventArgs e)
        {
            // A new GUID per upload keeps concurrent uploads from sharing a file.
            tempFileName = "justDelete_" + Guid.NewGuid().ToString() + ".ucf";
            string tempFilePath = GlobalSettings.StorageDirectory + Path.DirectorySeparatorChar + tempFileName;
            // The hidden field holds the virtual path; import_Click reduces it to the file name
            // again.
            tempFile.Value = tempFilePath;

            documentTypeFile.PostedFile.SaveAs(Server.MapPath(tempFilePath));

            //Submit the file to XmlDocument
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(Server.MapPath(tempFilePath));

            //Try converting it to a form
            var form = ImportExportHelper.ImportFormFromXml(xd, false, "");

            name.Text = HttpUtility.HtmlEncode(form.Name);
            fields.Text = HttpUtility.HtmlEncode(getFormFields(form));
            Wizard.Visible = false;
            done.Visible = false;
            Confirm.Visible = true;
        }

        /// <summary>
        /// Builds a short phrase listing field captions, and lists every field when there are four
        /// or fewer. Three fields A, B and C give "A ,B and C"; one field gives just its caption;
        /// no fields give an empty string.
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
                // With five or more fields, the first four are named and the rest are counted: six
                // fields give "A ,B ,C ,D and two additional fields".
                for (int i = 0; i < 3; i++)
                {
                    strFields += f.AllFields[i].Caption + " ,";
                }

                //after the third we add the four, and a correct comma separator
                strFields += f.AllFields[3].Caption + " and ";

                //We only have 10 numberWords, so returning any more fields if the case might make us throw an exception.
                if (f.AllFields.Count > 14)
                {
                    // Above 14 fields the count no longer fits the ten number words (14 - 5 is
                    // index 9, the last), so a fixed phrase is used instead.
                    strFields += "a lot more";
                }
                else
                {

                    //create a "and six additional field", "and x additional fields" text phrase
                    strFields += numberWords[f.AllFields.Count - 5] + " additional field";

                    // The word is plural unless exactly one field remains, which means five fields
                    // in total.
                    if (f.AllFields.Count - 4 != 1)
                        strFields += "s";
                }
            }

            return strFields;
        }
    }
}
