/*
 * Declares the tree menu entry for exporting a form, together with its script and stylesheet.
 * RequiredKeys names exportUrl, which FormTreeController adds to both active and archived form
 * nodes for users who can manage forms.
 */
using System.Web;
using Umbraco.Cms.Web.Model.BackOffice.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using ClientDependency.Core;

namespace Umbraco.Forms.MVC.MenuItems
{
    [MenuItem("B10DD6D8-06A7-4715-8F02-E2A307B9368C", "Export Form", true, true, "Contour.MenuItems.exportForm", "menu-export-form")]
    [ClientDependency(ClientDependencyType.Javascript, "/App_Plugins/Packages/Contour/Scripts/Tree/MenuItems.js")]
    [ClientDependency(ClientDependencyType.Css, "/App_Plugins/Packages/Contour/Content/Styles/menuitems.css")]
    public class ExportForm : RequiresDataKeyMenuItem
    {
        public override string[] RequiredKeys
        {
            get { return new[] { "exportUrl" }; }
        }
    }
}
