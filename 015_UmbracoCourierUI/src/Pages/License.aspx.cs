/*
 * A plain page with an empty load handler and one form field.
 */
using System;
using System.Web.UI.HtmlControls;

namespace Umbraco.Courier.UI.Pages {
    public class License : System.Web.UI.Page {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e) {

        }
    }
}
