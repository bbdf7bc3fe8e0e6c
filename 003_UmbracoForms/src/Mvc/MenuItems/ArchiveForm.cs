/*
 * Declares the tree menu entry for archiving a form, together with the stylesheet and script it
 * loads. RequiredKeys names archiveUrl, the data key that FormTreeController adds to active form
 * nodes for users who can manage forms.
 */
using System.Web;
using Umbraco.Cms.Web.Model.BackOffice.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using ClientDependency.Core;

namespace Umbraco.Forms.MVC.MenuItems
{
    [ClientDependency(ClientDependencyType.Css, "/App_Plugins/Packages/Contour/Content/Styles/menuitems.css")]
    [MenuItem("6C6FA35D-FB2D-4C3B-87BB-87287970D812", "Archive Form", false, true, "Contour.MenuItems.archiveForm", "menu-archive-form")]
    [ClientDependency(ClientDependencyType.Javascript, "/App_Plugins/Packages/Contour/Scripts/Tree/MenuItems.js")]
    public class ArchiveForm : RequiresDataKeyMenuItem
    {
        public override string[] RequiredKeys
        {
            get { return new[] { "archiveUrl" }; }
        }

    }
}
