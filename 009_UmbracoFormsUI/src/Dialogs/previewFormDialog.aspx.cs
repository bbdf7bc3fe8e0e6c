/*
 * Shows a form rendered either for preview or for editing an existing entry. OnInit loads the form
 * from a record id or from a form id, and hides the notice when a record is given. If the form's
 * cookie is set, it clears the cookie and redirects to the same URL. Otherwise it adds the render
 * control with editing allowed.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using umbraco;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.UI.Usercontrols;
using Umbraco.Forms.UI.Pages;
using Umbraco.Forms.Core.Services;


namespace Umbraco.Forms.UI.Dialogs
{
    /// <summary>
    /// Summary description for previewFormDialog.
    /// </summary>
    public partial class previewFormDialog : ContourBasePage
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl uformNotice;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            FormStorage fs = new FormStorage();
            Form f;
            // recordGuid takes precedence over guid when both are present.
            if (Request["recordGuid"] != null)
            {
                f = fs.GetFormFromRecordId(new Guid(Request["recordGuid"]));
            }
            else
            {
                f = fs.GetForm(new Guid(Request["guid"]));
            }
            
            fs.Dispose();

            if (Request["recordGuid"] != null) uformNotice.Visible = false;

            //Handle the status of the form cookie
            string CookieValue = umbraco.library.RequestCookies(RecordService.GetCookieReference(f));
            if (!String.IsNullOrEmpty(CookieValue) && !Page.IsPostBack)
            {
                RecordService.ClearCookies(f);
                // Response.Redirect ends the current request, so the render control is only added
                // on the request that follows.
                Response.Redirect(Request.Url.ToString());
            }

            // Added in OnInit so it exists before postback data is processed.
            RenderForm RenderForm = (RenderForm)new UserControl().LoadControl("~/usercontrols/umbracoContour/RenderForm.ascx");

            RenderForm.AllowEditing = true;
            RenderForm.FormGuid = f.Id.ToString();
            PlaceHolder1.Controls.Add(RenderForm);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
         
        }
    }
}
