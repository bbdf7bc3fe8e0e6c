/*
 * Dialog page that archives or unarchives one form, chosen by the guid in the request. Any
 * unarchive parameter, whatever its value, switches the button text and makes submit clear the
 * archived flag instead of setting it. After saving, the form's HTML-encoded name is shown in the
 * done panel.
 */
using System;
using umbraco.cms.businesslogic.web;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;

using businesslogic = umbraco.BusinessLogic;

namespace Umbraco.Forms.UI.Dialogs
{
    public class archiveForm : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal FeedBackMessage;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Panel archive;
        protected System.Web.UI.WebControls.Button submit;
        protected System.Web.UI.WebControls.Panel done;
        protected System.Web.UI.WebControls.Literal nameConfirm;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (Request["unarchive"] != null)
                    submit.Text = "Unarchive";
            }
        }

        protected void submit_Click(object sender, EventArgs e)
        {
            // Without a guid nothing happens. A guid that doesn't parse throws before anything is
            // saved.
            if (Request["guid"] != null)
            {
                FormStorage fs = new FormStorage();
                Form form = fs.GetForm(new Guid(Request["guid"].ToString()));
                form.Archived = Request["unarchive"] == null ? true : false;
                fs.UpdateForm(form);
                fs.Dispose();

                nameConfirm.Text = System.Web.HttpUtility.HtmlEncode(form.Name);

                archive.Visible = false;
                done.Visible = true;
            }
        }
    }
}
