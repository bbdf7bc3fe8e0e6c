/*
 * Declares the tree menu entry for unarchiving a form, together with its stylesheet and script.
 * RequiredKeys names unarchiveUrl, which FormTreeController adds only to form nodes listed under
 * the Archive node.
 */
using System.Web;
using Umbraco.Cms.Web.Model.BackOffice.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using ClientDependency.Core;

namespace Umbraco.Forms.MVC.MenuItems
{
    [MenuItem("B66C2FB5-2308-435F-8D43-2DDD565A9BE5", "Unarchive Form", false, true, "Contour.MenuItems.unarchiveForm", "menu-unarchive-form")]
    [ClientDependency(ClientDependencyType.Css, "/App_Plugins/Packages/Contour/Content/Styles/menuitems.css")]
    [ClientDependency(ClientDependencyType.Javascript, "/App_Plugins/Packages/Contour/Scripts/Tree/MenuItems.js")]
    public class UnArchiveForm : RequiresDataKeyMenuItem
    {
        public override string[] RequiredKeys
        {
            get { return new[] { "unarchiveUrl" }; }
        }

    }
}
