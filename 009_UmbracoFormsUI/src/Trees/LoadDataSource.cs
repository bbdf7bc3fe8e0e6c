/*
 * Builds the back-office tree of data sources. Every step first calls
 * Security.CanCurrentUserManageDataSources, which opens storage on each call. A user without that
 * right gets a dimmed root, no root actions, no client script and no child nodes. Permitted users
 * see one node per data source, sorted by name, and each node opens the data source editor through
 * the openDataSource function that RenderJS writes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;


using umbraco.cms.presentation.Trees;
using umbraco.BusinessLogic.Actions;
using umbraco.interfaces;

namespace Umbraco.Forms.UI.Trees
{    
	public class LoadDataSource : BaseTree
	{
        public LoadDataSource(string application) : base(application) { }
        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = FolderIcon;
            rootNode.OpenIcon = FolderIconOpen;
            rootNode.NodeType = TreeAlias;
            rootNode.NodeID = "init";

            //dim the node if we can't manage
            if (Security.CanCurrentUserManageDataSources() == false)
            {
                rootNode.DimNode();
            }
        }

        protected override void CreateRootNodeActions(ref System.Collections.Generic.List<IAction> actions)
        {
            // When permitted, the base class adds its default actions; otherwise the ref parameter
            // is replaced with an empty list, so the root shows no actions.
            if (Security.CanCurrentUserManageDataSources())
            {
                //the default is to add the refresh and new actions
                base.CreateRootNodeActions(ref actions);
            }
            else
            {
                //we have no actions
                actions = new List<IAction>();
            }
        }

        public override void RenderJS(ref StringBuilder Javascript)
		{
            if (Security.CanCurrentUserManageDataSources())
            {
                Javascript.Append("function openDataSource(guid){");
                Javascript.Append("parent.right.document.location.href = 'plugins/umbracoContour/editDataSource.aspx?guid=' + guid;");
                Javascript.Append("}");
            }
		}

        public override void Render(ref XmlTree tree)
        {
            if (Security.CanCurrentUserManageDataSources())
            {
                Data.Storage.DataSourceStorage dataSourceStorage = new Data.Storage.DataSourceStorage();
                List<Core.FormDataSource> dataSources = dataSourceStorage.GetAllDataSources().OrderBy(ds => ds.Name).ToList();
                foreach (Core.FormDataSource dataSource in dataSources)
                {
                    XmlTreeNode xNode = XmlTreeNode.Create(this);
                    xNode.NodeID = dataSource.Id.ToString();
                    xNode.Text = dataSource.Name;
                    // Umbraco 7 or newer takes an icon class name; older versions take an image
                    // file name.
                    if(Core.CompatibilityHelper.IsVersion7OrNewer)
                        xNode.Icon = "icon-box";
                    else
                        xNode.Icon = "icon_datasource.gif";
                    // A click calls openDataSource from RenderJS with the GUID; the function and
                    // the nodes are emitted under the same permission check.
                    xNode.Action = "javascript:openDataSource('" + dataSource.Id + "')";
                    tree.Add(xNode);
                }
                dataSourceStorage.Dispose();
            }                    
        }
	}


}
