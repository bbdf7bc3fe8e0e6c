/*
 * Code-behind for the entries dashboard user control. It only declares its pane, and nothing is
 * loaded or bound on page load.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Umbraco.Forms.Data.Storage;
using businesslogic = umbraco.BusinessLogic;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.UI.Dashboard
{
    public class EntriesDashboard : System.Web.UI.UserControl
    {
        protected umbraco.uicontrols.Pane entries;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
