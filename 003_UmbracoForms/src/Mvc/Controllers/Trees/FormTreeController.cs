/*
 * Builds the back-office tree of forms, choosing one of three branches from the query string. With
 * neither formId nor archive present it lists the active forms and an Archive node. With formId
 * present it lists the child nodes of one form, and with only archive present it lists the forms
 * shown under Archive. Each form node is given a query string holding formId, and the Archive node
 * one holding archive, which are the keys that select the other two branches. Security checks
 * decide which nodes and menu items appear, and CreateRootNode separately fills the root menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Umbraco.Forms.MVC.MenuItems;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.MVC.Models;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Model.BackOffice.Trees;
using Umbraco.Cms.Web.Trees;
using Umbraco.Cms.Web.Trees;
using Umbraco.Cms.Web.Trees.MenuItems;
using Umbraco.Framework;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web;

namespace Umbraco.Forms.MVC.Controllers.Trees {

    [Tree("A086169C-95E2-492C-8A70-FEC5D3AB303C", "Forms")]
    public class FormTreeController : SupportsEditorTreeController {
        public FormTreeController(IBackOfficeRequestContext requestContext)
            : base(requestContext) {}        

        protected override HiveId RootNodeId { get { return new HiveId("system", null, new Guid("607671AF-475A-49C0-BDA9-782C687595A7")); } }

        /// <summary>
        /// Editor controller id used to build the Edit URL of every form node, both active and
        /// archived.
        /// </summary>
        public override Guid EditorControllerId {
            get { return new Guid("CD0D59B9-3F59-488B-B4E3-CCE4F217A458"); }
        }

        protected override UmbracoTreeResult GetTreeData(HiveId id, FormCollection queryStrings) {
            // Top level. One FormStorage serves both reads. The set fetched with true is the one
            // the archive branch below lists, and the set fetched with false is listed here
            // directly.
            if (!queryStrings.ContainsKey("formId") && !queryStrings.ContainsKey("archive")) {
                FormStorage fs = new FormStorage();
                var forms = fs.GetFormsTreeData(true);
                // The Archive node is added only when the first set is non-empty, so with no such
                // forms the tree has no Archive entry.
                if (forms.Any()) {
                    // make the Archive node
                    FormCollection queryStringsArchive = queryStrings;
                    // queryStringsArchive refers to the same FormCollection as queryStrings, not a
                    // copy, so these edits change queryStrings itself. Removing both keys first
                    // matters because Add on an existing key appends a second value instead of
                    // replacing it.
                    queryStringsArchive.Remove("formId");
                    queryStringsArchive.Remove("archive");
                    queryStringsArchive.Add("archive", "archive");

                    // The HiveId is the literal string archive, and an empty string is passed
                    // where form nodes pass an editor URL.
                    var archiveNode = CreateTreeNode(new HiveId("archive"), queryStringsArchive,
                        "Archive", "", true, "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_archive.png");
                    NodeCollection.Add(archiveNode);
                }

                var forms2 = fs.GetFormsTreeData(false);
                foreach (var f in forms2) {
                    // Forms the current user cannot access are skipped entirely, with neither a
                    // node nor a menu.
                    if (Security.HasAccessToForm(f.Id)) {
                        // reset querystring
                        FormCollection queryStringsArchive = queryStrings;
                        queryStringsArchive.Remove("formId");
                        queryStringsArchive.Remove("archive");
                        // Each pass removes the previous form's formId before adding this one, so
                        // after forms A then B the collection holds formId=B rather than A,B.
                        queryStringsArchive.Add("formId", f.Id.ToString());

                        var node = CreateTreeNode(new HiveId(f.Id), queryStringsArchive, f.Name,
                        Url.GetEditorUrl("Edit", EditorControllerId, new {id = (new HiveId(f.Id))}), true, "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_form.gif");
                        // Archive, Export and Delete appear only for users who can manage forms.
                        // The archiveUrl and exportUrl keys match the RequiredKeys declared by
                        // ArchiveForm and ExportForm.
                        if (Security.CanCurrentUserManageForms()) {
                            node.AddEditorMenuItem<ArchiveForm>(this, "archiveUrl", "Archive");
                            node.AddEditorMenuItem<ExportForm>(this, "exportUrl", "Export");
                            node.AddEditorMenuItem<Delete>(this, "deleteUrl", "Delete");
                        }
                        NodeCollection.Add(node);
                    }
                }
                // Disposed only after both reads and the loop have finished with it.
                fs.Dispose();
            }
            else if (queryStrings.ContainsKey("formId")) {
                // The raw string is kept for the child node ids, while a parsed Guid feeds the
                // editor URLs.
                var formIdParam = queryStrings["formId"];
                var formId = Guid.Empty;
                // The TryParse result is ignored. Unparsable text leaves formId as Guid.Empty, so
                // the editor URLs get an empty-Guid HiveId while the node ids still use the raw
                // text.
                Guid.TryParse(formIdParam, out formId);
                                
                // Entries and WorkFlows both use HiveId(formIdParam) and a null query string, and
                // each passes its own editor controller Guid instead of EditorControllerId.
                var entries = CreateTreeNode(new HiveId(formIdParam), null, "Entries", Url.GetEditorUrl("Edit", new Guid("402639EB-159E-453D-A685-4B9B8530430C"), new { id = (new HiveId(formId)) }), false, "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_entries.gif");

                // The workflow node is shown only to users who can manage workflows, and it is
                // added to NodeCollection before Entries.
                if(Security.CanCurrentUserManageWorkflows()) {
                    var workflow = CreateTreeNode(new HiveId(formIdParam), null, "WorkFlows", Url.GetEditorUrl("Edit", new Guid("4039EA90-2242-46CC-A250-BD98173C8192"), new { id = (new HiveId(formId)) }), false, "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_workflow.gif");
                    NodeCollection.Add(workflow);
                }

                NodeCollection.Add(entries);
                
            }
            else if (queryStrings.ContainsKey("archive")) {
                // Lists the same set the top level fetched with true, offering UnArchive where
                // active forms offer Archive. Export and Delete use the same keys as on active
                // forms.
                FormStorage fs = new FormStorage();
                var forms2 = fs.GetFormsTreeData(true);
                foreach (var f in forms2) {
                    if (Security.HasAccessToForm(f.Id)) {
                        FormCollection queryStringsArchive = queryStrings;
                        queryStringsArchive.Remove("formId");
                        queryStringsArchive.Remove("archive");
                        // As above, the shared collection ends up holding only this form's formId.
                        queryStringsArchive.Add("formId", f.Id.ToString());

                        var node = CreateTreeNode(new HiveId(f.Id), queryStringsArchive, f.Name,
                        Url.GetEditorUrl("Edit", EditorControllerId, new {id = (new HiveId(f.Id))}), true, "/../App_Plugins/Packages/Contour/Content/Images/TreeIcons/icon_form.gif");
                        if (Security.CanCurrentUserManageForms()) {
                            node.AddEditorMenuItem<UnArchiveForm>(this, "unarchiveUrl", "UnArchive");
                            node.AddEditorMenuItem<ExportForm>(this, "exportUrl", "Export");
                            node.AddEditorMenuItem<Delete>(this, "deleteUrl", "Delete");
                        }
                        NodeCollection.Add(node);
                    }
                }
                fs.Dispose();
            }


            return UmbracoTree();

        }

        protected override TreeNode CreateRootNode(FormCollection queryStrings) {
            var root = base.CreateRootNode(queryStrings);

            // Create appears only for users who can manage forms, while Import is added for every
            // user. importUrl matches ImportForm's RequiredKeys.
            if (Security.CanCurrentUserManageForms()) {
                root.AddEditorMenuItem<CreateItem>(this, "createUrl", "CreateNew");
            }

            root.AddEditorMenuItem<ImportForm>(this, "importUrl", "Import");

            // Always allow the user to refresh the tree
            root.AddMenuItem<Reload>();

            return root;
        }
    }
}
