/*
 * Lists one tree node per enabled user with a positive id whose applications include the alias
 * tested below. Clicking a node calls openFormsSecurity, defined by RenderJS, which loads a
 * security edit page for that user id into the right frame. The root menu is cut down to Refresh
 * only.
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
using System.Web;
using System.Web.Security;

namespace Umbraco.Forms.UI.Trees
{
  public class LoadFormsSecurity : BaseTree
  {
    public LoadFormsSecurity(string application) : base(application) { }

        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = FolderIcon;
            rootNode.OpenIcon = FolderIconOpen;
            rootNode.NodeType = TreeAlias;
            rootNode.NodeID = "init";
        }

        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            // Clearing first removes any actions already in the list, leaving Refresh as the only
            // entry.
            actions.Clear();
            actions.Add(ActionRefresh.Instance);
        }

        public override void RenderJS(ref StringBuilder Javascript)
        {
            Javascript.Append("function openFormsSecurity(userid){");
            Javascript.Append("parent.right.document.location.href = 'plugins/umbracoContour/editFormsSecurity.aspx?userid=' + userid;");
            Javascript.Append("}");
        }

        public override void Render(ref XmlTree tree)
        {
            foreach (User u in User.getAll())
            {
                // Users with an id of 0 or below and disabled users are skipped before their
                // applications are checked.
                if (u.Id > 0 && !u.Disabled)
                {
                    // The aliases are joined with a ';' before and after each one, so Contains
                    // matches only a whole alias; for example, aliases "a" and "b" give ";a;b;".
                    string apps = ";";
                    foreach (Application app in u.Applications)
                        apps += app.alias + ";";
                    if (apps.Contains(";contour;"))
                    {
                        XmlTreeNode xNode = XmlTreeNode.Create(this);
                        xNode.NodeID = u.Id.ToString();
                        xNode.Text = u.Name;
                        xNode.Action = "javascript:openFormsSecurity('" + u.Id.ToString() + "');";
                        xNode.Icon = "user.gif";
                        tree.Add(xNode);
                    }
                }
            }
        }
    }
}
