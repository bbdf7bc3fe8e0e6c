// Stand-in for the CMS host's package installer, its last step only: after a package is installed, the host loads
// the package's installer control once in a page. Not the host itself. The controls already run in this
// environment are listed in App_Data/packages/installed.txt.
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Umbraco.Web.BackOffice
{
    /// <summary>The page behind /umbraco/developer/packages/installer.aspx?control=~/usercontrols/....ascx.</summary>
    public class PackageInstallPage : umbraco.BasePages.UmbracoEnsuredPage
    {
        protected PlaceHolder installer;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var control = Request.QueryString["control"] ?? "";
            var list = Server.MapPath("~/App_Data/packages/installed.txt");
            if (!control.EndsWith(".ascx", StringComparison.OrdinalIgnoreCase) || (File.Exists(list) && File.ReadAllLines(list).Contains(control)))
            {
                installer.Controls.Add(new LiteralControl("<p>Nothing to install: " + System.Web.HttpUtility.HtmlEncode(control) + " has run in this environment.</p>"));
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(list));
            File.AppendAllLines(list, new[] { control });
            installer.Controls.Add(LoadControl(control));
        }
    }
}
