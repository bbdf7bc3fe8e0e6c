/*
 * Before the page is built, this finds the first document node in the current Umbraco content
 * cache and stores its id under "pageID" in the request items, so the preview dialog has a page to
 * render against. Any exception while reading the cache is swallowed, so base.OnPreInit always
 * runs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using umbraco.BasePages;
using umbraco.presentation;

namespace Umbraco.Forms.UI.Dialogs
{
    public partial class previewFormDialogMvc : Page
    {
        protected override void OnPreInit(EventArgs e)
        {
            try
            {
                var node = UmbracoContext.Current.GetXml().SelectSingleNode("//* [@isDoc]");
                // With no document node to render against, the request goes to the non-MVC
                // previewFormDialog.aspx, passing the same guid along.
                if (node == null) Response.Redirect("previewFormDialog.aspx?guid=" + Request["guid"]);
                HttpContext.Current.Items["pageID"] = node.Attributes["id"].Value;
            }
            catch (Exception) { }
            base.OnPreInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
