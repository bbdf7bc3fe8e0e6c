/*
 * Renders the newest 40 status lines recorded under the "statusId" query value, newest first,
 * joined with <br/>.
 */
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.UI.Application;

namespace Umbraco.Courier.UI.Pages
{
    public partial class status : umbraco.BasePages.UmbracoEnsuredPage
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            var status = StatusMonitor.GetStatus(40, Request.QueryString["statusId"]);
            if (status.Count() > 0)
            {
                // Once a run ends, the "#0" marker written by StatusMonitor.Dispose is the newest
                // entry, so it appears first and is removed before display.
                if (status[0] == "#0")
                {
                    List<string> list = status.ToList();
                    list.RemoveAt(0);
                    status = list.ToArray();
                }

                StatusLines.InnerHtml = string.Join("<br/>", status);
            }
        }

    }
}
