/*
 * Builds the back-office tree of data sources. The root gets a create item only for users allowed
 * to manage data sources and is dimmed for everyone else. GetTreeData adds one node per data
 * source, sorted by name, each opening the editor named by EditorControllerId and carrying a
 * Delete item. Users without the permission get an empty tree.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Model.BackOffice.UI;
using Umbraco.Cms.Web.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework;
using Umbraco.Cms.Web.Model.BackOffice.Trees;

namespace Umbraco.Forms.MVC.Controllers.Trees
{
    [Tree("DDE28DA1-49EB-4589-99E1-998D6A098451", "Data Sources")]
    public class DataSourceTreeController : SupportsEditorTreeController
    {
        public DataSourceTreeController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {

        }

        protected override HiveId RootNodeId
        {
            get { return new HiveId("system", null, new HiveIdValue(new Guid("A0113F8C-C71C-4885-BC7C-63B51E5B5599"))); }
        }

        /// <summary>
        /// The same Guid is repeated in GetTreeData's editor URL, so both must change together.
        /// </summary>
        public override Guid EditorControllerId
        {
            get { return new Guid("FF4FB268-2778-4B3C-AB82-CE317B7BB2F0"); }
        }

        protected override UmbracoTreeResult GetTreeData(HiveId id, System.Web.Mvc.FormCollection queryStrings)
        {
            // Uses the same permission check as CreateRootNode, so the create item and the listing
            // appear or disappear together.
            if (Security.CanCurrentUserManageDataSources())
            {
                var storage = new DataSourceStorage();

                // ToList fixes the sorted list before nodes are built, and storage is disposed
                // only after the loop.
                foreach (var ds in storage.GetAllDataSources().OrderBy(ds => ds.Name).ToList())
                {
                    var item = this.CreateTreeNode(new HiveId(ds.Id),
                                                   queryStrings,
                                                   ds.Name,
                                                   this.Url.GetEditorUrl("Edit",
                                                                         new Guid("FF4FB268-2778-4B3C-AB82-CE317B7BB2F0"),
                                                                         new
                                                                             {
                                                                                 id = new HiveId(ds.Id)
                                                                             }),
                                                    false, icon: "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_datasource.gif");
                    // The menu item reaches the editor's Delete action through the deleteUrl key.
                    item.AddEditorMenuItem<Delete>(this, "deleteUrl", "Delete");
                    NodeCollection.Add(item);
                }
                storage.Dispose();
            }

            return UmbracoTree();
        }

        protected override Umbraco.Cms.Web.Model.BackOffice.Trees.TreeNode CreateRootNode(System.Web.Mvc.FormCollection queryStrings)
        {
            var node = base.CreateRootNode(queryStrings);
            if (Security.CanCurrentUserManageDataSources())
            {
                node.AddEditorMenuItem<CreateItem>(this, "createUrl", "CreateNew");
            }
            else
            {
                node.Style.DimNode();
            }

            // Added outside the permission check so any user can refresh the node.
            node.AddMenuItem<Reload>();

            return node;
        }
    }
}
