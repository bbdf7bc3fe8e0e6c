using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Umbraco.Courier.UI.MasterPages
{
	/// <summary>
	/// Master page for full Courier pages. Like CourierDialog, it only exposes head and body
	/// content placeholders, and Page_Load does nothing.
	/// </summary>
	public class CourierPage : MasterPage
	{
        protected void Page_Load(object sender, EventArgs e)
        {
        
        }

        #region Web Form Designer generated code
        /// <summary>
        /// head control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        /// <summary>
        /// body control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.ContentPlaceHolder body;
		#endregion
	}
}
