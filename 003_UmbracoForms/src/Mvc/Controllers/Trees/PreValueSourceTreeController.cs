/*
 * Lists the prevalue sources from storage as a flat, name-sorted tree, gated by the current user's
 * permission to manage prevalues. Without that permission, GetTreeData adds no nodes, and
 * CreateRootNode dims the root and leaves out the create item. With it, each source gets an edit
 * link and a Delete menu item, and the root offers create and reload.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Model.BackOffice.Trees;
using Umbraco.Cms.Web.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework;
using Umbraco.Hive.RepositoryTypes;

namespace Umbraco.Forms.MVC.Controllers.Trees
{
    [Umbraco.Cms.Web.Model.BackOffice.Trees.Tree("42A389E0-2799-418E-8722-F83E8192E4C1", "Prevalue Sources")]
    public class PreValueSourceTreeController : SupportsEditorTreeController
    {
        public PreValueSourceTreeController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {
        }

        protected override HiveId RootNodeId
        {
            get
            {
                return new HiveId("system", null, new HiveIdValue(new Guid("7A9C48F1-CA2F-4868-94C0-019762CA05E0")));
            }
        }

        public override Guid EditorControllerId
        {
            get { return new Guid("9E06A621-F824-4A98-9F81-70E1AD61AF36"); }
        }

        protected override UmbracoTreeResult GetTreeData(HiveId id, FormCollection queryStrings)
        {
            if (Security.CanCurrentUserManagePreValues())
            {
                PrevalueSourceStorage s = new PrevalueSourceStorage();
                // Sources are loaded in full and ordered by Name before any node is built, so the
                // tree order is alphabetical whatever the storage order is.
                var nodes = s.GetAllPrevalueSources().OrderBy(pv => pv.Name).ToList();
                foreach (var node in nodes)
                {
                    // The source's Id is wrapped in a HiveId and used both as the node id and as
                    // the nodeId route value of the editor URL, so the editor receives the same
                    // key the tree shows.
                    var item = this.CreateTreeNode(new HiveId(node.Id), queryStrings, node.Name, Url.GetEditorUrl("Edit", new Guid("9E06A621-F824-4A98-9F81-70E1AD61AF36"), new { nodeId = new HiveId(node.Id) }), false,  "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_prevaluesource.gif");
                    item.AddEditorMenuItem<Delete>(this, "deleteUrl", "Delete");
                    this.NodeCollection.Add(item);
                }
                s.Dispose();
            }
            return UmbracoTree();


        }

        protected override TreeNode CreateRootNode(FormCollection queryStrings)
        {
            //create our root node based on DefaultTree
            var root = base.CreateRootNode(queryStrings);

            // Repeats the permission check, so the root menu offers creation only to users for
            // whom GetTreeData would list sources.
            if(Security.CanCurrentUserManagePreValues())
            {
                root.AddEditorMenuItem<CreateItem>(this, "createUrl", "CreateNew");
            }
            else
            {
                root.Style.DimNode();
            }
            
            root.AddMenuItem<Reload>();

            return root;
        }

    }
}
