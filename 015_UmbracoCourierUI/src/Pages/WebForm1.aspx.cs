/*
 * Code-behind for a page whose load handler does nothing.
 */
using System;
namespace Umbraco.Courier.UI.Pages
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
