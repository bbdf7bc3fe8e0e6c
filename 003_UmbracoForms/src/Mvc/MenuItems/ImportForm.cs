/*
 * Declares the tree menu entry for importing a form, together with its script and stylesheet.
 * RequiredKeys names importUrl, which FormTreeController's CreateRootNode adds to the tree root
 * for every user.
 */
using System.Web;
using Umbraco.Cms.Web.Model.BackOffice.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using ClientDependency.Core;

namespace Umbraco.Forms.MVC.MenuItems
{
    [ClientDependency(ClientDependencyType.Javascript, "/App_Plugins/Packages/Contour/Scripts/Tree/MenuItems.js")]
    [MenuItem("05BEAD2D-09F6-4C7A-A39E-28682A2F81F5", "Import Form", true, true, "Contour.MenuItems.importForm", "menu-import-form")]
    [ClientDependency(ClientDependencyType.Css, "/App_Plugins/Packages/Contour/Content/Styles/menuitems.css")]
    public class ImportForm : RequiresDataKeyMenuItem
    {
        public override string[] RequiredKeys
        {
            get { return new[] { "importUrl" }; }
        }
    }
}
