/*
 * Code-behind for a dialog page whose load handler does nothing.
 */
using System;
namespace Umbraco.Courier.UI.Dialogs
{
    public partial class ResourceBrowser : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
