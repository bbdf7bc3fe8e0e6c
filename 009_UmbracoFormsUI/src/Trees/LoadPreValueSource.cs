/*
 * Lists every prevalue source, sorted by name, as a tree node whose Action calls
 * openPreValueSource to open its edit page by guid. Every member checks the manage-prevalues
 * permission. Without it, the root node is dimmed, its menu is emptied, no script is emitted and
 * no child nodes are rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using umbraco.BusinessLogic;
using umbraco.cms.presentation.Trees;
using umbraco.BusinessLogic.Actions;
using umbraco.interfaces;
using umbraco.DataLayer;
using System.Data;
using Umbraco.Forms.Data.Storage;
using System.Web;
using Umbraco.Forms.Core;
using Umbraco.Forms.UI.Trees;

namespace Umbraco.Forms.UI.Trees
{
    public class LoadPreValueSource : BaseTree
    {
        public LoadPreValueSource(string application) : base(application) { }

        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = FolderIcon;
            rootNode.OpenIcon = FolderIconOpen;
            rootNode.NodeType = TreeAlias;
            rootNode.NodeID = "init";

            // Users without the permission still see the root node, but it is dimmed.
            if(!Security.CanCurrentUserManagePreValues())
            {
                rootNode.DimNode();
            }
        }

        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            // Permitted users get the base class's root actions, while others get the ref list
            // replaced by an empty one.
            if (Security.CanCurrentUserManagePreValues())
            {
                base.CreateRootNodeActions(ref actions);
            }
            else
            {
                actions = new List<IAction>();
            }
        }

        public override void RenderJS(ref StringBuilder Javascript)
        {
            // The function is emitted under the same permission check as Render, so the node
            // Actions that call openPreValueSource only appear alongside it.
            if (Security.CanCurrentUserManagePreValues())
            {
                Javascript.Append("function openPreValueSource(guid){");
                Javascript.Append("parent.right.document.location.href = 'plugins/umbracoContour/editPrevalueSource.aspx?guid=' + guid;");
                Javascript.Append("}");
            }
        }

        public override void Render(ref XmlTree tree)
        {
            if (Security.CanCurrentUserManagePreValues())
            {
                PrevalueSourceStorage ps = new PrevalueSourceStorage();

                // Although the loop variable is named form, it holds a prevalue source. Sources
                // are listed in name order.
                foreach (FieldPreValueSource form in ps.GetAllPrevalueSources().OrderBy(pv => pv.Name).ToList())
                {
                    XmlTreeNode node = XmlTreeNode.Create(this);
                    node.NodeID = form.Id.ToString();
                    node.Text = form.Name;
                    // Newer platform versions get a font icon name, and older ones get an image
                    // file.
                    if (CompatibilityHelper.IsVersion7OrNewer)
                        node.Icon = "icon-list";
                    else
                        node.Icon = "icon_prevaluesource.gif";
                    node.Action = "javascript:openPreValueSource('" + form.Id + "')";
                    tree.Add(node);
                }

                // The storage is disposed inside the permission branch because it is only created
                // there.
                ps.Dispose();
            }
        }
    }
}
