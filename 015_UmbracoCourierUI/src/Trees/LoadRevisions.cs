/*
 * Builds the local revisions tree. Render lists every local revision, sorted, as leaf nodes, but
 * only when no revisionparam is given and IsLight is false; otherwise it adds nothing. Node IDs
 * are revision names passed through CompatibilityHelper.EncodeTreeNodeId, the same encoding
 * CreateRevisionPath applies. Context-menu actions depend on user settings: transfer needs at
 * least one configured repository and TransferRevisions, and the base actions need
 * ManageLocalRevision.
 */
using System;
using System.Linq;
using umbraco.cms.presentation.Trees;
using System.Web;
using System.Text;
using System.Collections.Generic;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Exceptions;
using umbraco.interfaces;
using Umbraco.Courier.Core.Common.Extensions;
using umbraco.BusinessLogic.Actions;
using Umbraco.Courier.Core.Licensing;

namespace Umbraco.Courier.UI.Trees
{
    public class LoadRevisions : BaseTree
    {
        public LoadRevisions(string application) : base(application) { }

        public override void Render(ref XmlTree tree)
        {
            // Both objects are disposed when the block ends, the storage before the context it was
            // created with.
            using (var context = new Core.ExecutionContext())
            using (var revisionStorage = new Core.Storage.RevisionStorage(context))
            {

                string requestedRevision = string.Empty;
                //Check if we're loading the root or not
                if (HttpContext.Current.Request.QueryString["revisionparam"] != null)
                {
                    requestedRevision = HttpContext.Current.Request.QueryString["revisionparam"];
                }

                // A non-empty revisionparam renders nothing, because revisions have no children.
                if ((requestedRevision == string.Empty) && !(InfralutionLicensing.IsLight()))
                {
                    var revisions = revisionStorage.GetAllLocalRevisions().OrderBy(f => f);
                    foreach (var c in revisions.ToList())
                    {
                        var node = XmlTreeNode.Create(this);
                        // The ID is encoded while Text shows the raw name. CreateRevisionPath must
                        // use the same encoding for paths to find these nodes.
                        node.NodeID = CompatibilityHelper.EncodeTreeNodeId(c);
                        node.Text = c;
                        node.Icon = UIConfiguration.RevisionTreeIcon;
                        node.HasChildren = false;
                        node.Action = "javascript:openRevision('" + HttpUtility.JavaScriptStringEncode(c) + "')";
                        if (!this.IsDialog)
                            node.Source = "tree.aspx?revisionparam=" + c + "&app=" + this.m_app + "&treeType=" + System.Web.HttpContext.Current.Request.QueryString["treeType"] + "&rnd=" + Guid.NewGuid();
                        tree.Add(node);
                    }
                }
            }
        }



        public override void RenderJS(ref StringBuilder Javascript)
        {
            Javascript.Append(@"function openRevision(revision){");
            Javascript.Append(@"UmbClientMgr.contentFrame('" + UIConfiguration.RevisionViewPage + "?revision=' + revision);");
            Javascript.Append(@"}");
        }



        protected override void CreateAllowedActions(ref List<IAction> actions)
        {
            // A separate context is opened only to count the configured repositories.
            using (var context = new Core.ExecutionContext())
            {
                var repositoryStorage = new RepositoryStorage(context);
                // With no repositories configured, transfer is hidden even when the user has the
                // TransferRevisions setting.
                if (repositoryStorage.GetAllAliases().Any() && (Security.CourierSecurity.ValidateSetting(Security.UserSettings.TransferRevisions)))
                {
                    actions.Add(ActionTransferRevision.Instance);
                }
            }

            if (Security.CourierSecurity.ValidateSetting(Security.UserSettings.ManageLocalRevision))
            {
                // The base defaults are added after transfer, so when present they follow it in
                // the list.
                base.CreateAllowedActions(ref actions);
            }
        }

        protected override void CreateRootNode(ref XmlTreeNode rootNode)
        {
            rootNode.Icon = "icon-folder";
            rootNode.OpenIcon = "icon-folder";
            rootNode.NodeType = this.TreeAlias;
            rootNode.NodeID = "init";
            rootNode.Text = "Revisions";
            rootNode.Action = "javascript:UmbClientMgr.contentFrame('" + UIConfiguration.RevisionsViewPage + "');";
            // Here the root is relabelled and has no children, matching Render adding nothing in
            // this case.
            if (Core.Licensing.InfralutionLicensing.IsLight())
            {
                rootNode.Text = "Deploy";
                rootNode.HasChildren = false;
                rootNode.Icon = "uploadPackage.gif";
            }

        }

        protected override void CreateRootNodeActions(ref List<IAction> actions)
        {
            // New and a separator are added only when IsLight is false and the user has
            // ManageLocalRevision; Refresh is always added, and always last.
            if (!InfralutionLicensing.IsLight() && Security.CourierSecurity.ValidateSetting(Umbraco.Courier.UI.Security.UserSettings.ManageLocalRevision))
            {
                actions.Add(ActionNew.Instance);
                actions.Add(ContextMenuSeperator.Instance);
            }
            
            actions.Add(ActionRefresh.Instance);
        }


       public static string CreateRevisionPath(string revision)
       {
           // "init" is the root NodeID set in CreateRootNode, so a revision "r1" maps to
           // "-1,init," followed by the encoded form of "r1".
           return "-1,init,{0}".InvariantFormat(CompatibilityHelper.EncodeTreeNodeId(revision));
       }
    }
}
