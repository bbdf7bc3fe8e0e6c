/*
 * Builds a one-level back office tree of the users who have access to the "contour" application.
 * GetTreeData accepts only the root id and opens a read-only security store reader. It loads the
 * users related to the virtual user root, filters them and sorts them by name, then adds one leaf
 * node per user whose URL opens the editor identified by EditorControllerId. CreateRootNode adds a
 * Reload item to the root menu.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Umbraco.Framework;
using Umbraco.Hive.RepositoryTypes;
using Umbraco.Cms.Web.Trees;
using Umbraco.Framework.Mandates;
using Umbraco.Framework.Persistence.Caching;
using Umbraco.Framework.Persistence.Model.Associations;
using Umbraco.Framework.Persistence.Model.Constants;
using Umbraco.Framework.Persistence.Model.Constants.Entities;
using Umbraco.Hive;
using Umbraco.Hive.KeyValue;
using Umbraco.Cms.Web.Model.BackOffice;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Trees.MenuItems;
using Umbraco.Cms.Web.Model.BackOffice.Trees;

namespace Umbraco.Forms.MVC.Controllers.Trees
{
    /// <summary>
    /// The tree controller for showing the back office users that have access to Contour
    /// </summary>
    [Tree("6FBEDC05-71F5-4FB1-AA38-CBF29D0CF810", "Contour Security")]
    public class FormsSecurityTreeController : SupportsEditorTreeController
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="FormsSecurityTreeController"/> class.
        /// </summary>
        public FormsSecurityTreeController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {
        }

        /// <summary>
        /// Points at the virtual user root in the security store. GetTreeData compares each
        /// incoming parent id with this value to decide whether the request is for the top level.
        /// </summary>
        protected override HiveId RootNodeId
        {
            get
            {
                return new HiveId(new Uri("security://users"), String.Empty, FixedHiveIds.UserVirtualRoot.Value);
            }
        }

        public override Guid EditorControllerId
        {
            get { return new Guid("DA750B28-5EED-4C1A-9FE4-D2CFC799A956"); }
        }

        protected override UmbracoTreeResult GetTreeData(HiveId parentId, FormCollection queryStrings)
        {
            // Only the root level has children. Any other parent id reaches the throw below, so
            // the tree never expands beneath the user nodes.
            if (parentId == RootNodeId)
            {
                using (var securityStore = this.BackOfficeRequestContext.Application.Hive.GetReader<ISecurityStore>(parentId == RootNodeId ? new Uri("security://users") : parentId.ToUri()))
                {
                    // Fails fast with NotSupportedException, naming the route as a URI, when no
                    // hive provider answers for the security URI.
                    Mandate.That<NotSupportedException>(securityStore != null, x => new NotSupportedException("Could not find a hive provider for route: " + parentId.ToString(HiveIdFormatStyle.AsUri)));

                    using (var groupedReader = securityStore.CreateReadonly())
                    {

                        // Users are found through the default relation from UserVirtualRoot. They
                        // are kept only if their Applications list contains "contour", then
                        // ordered by Name, so nodes appear alphabetically.
                        User[] users = groupedReader.Repositories
                            .GetEntityByRelationType<Umbraco.Framework.Persistence.Model.Constants.Entities.User>(
                                FixedRelationTypes.DefaultRelationType, FixedHiveIds.UserVirtualRoot, new RelationMetaDatum[0])

                                .Where(x => x.Applications.Contains("contour"))
                               .OrderBy(x => x.Name)
                               .ToArray();

                        // Each user becomes a node keyed by the user's id and labelled with the
                        // user's name. Its link is the editor URL built from EditorControllerId,
                        // the registered components and the application settings.
                        foreach (var user in users.Select(user => CreateTreeNode(user.Id, queryStrings, user.Name, this.Url.GetEditorUrl(user.Id, this.EditorControllerId, this.BackOfficeRequestContext.RegisteredComponents, this.BackOfficeRequestContext.Application.Settings))))
                        {
                            user.Icon = "tree-user";
                            // Users are leaves, which matches the single-level rule enforced in
                            // the else branch.
                            user.HasChildren = false;
                            this.NodeCollection.Add(user);
                        }

                    }
                }
            }
            else
            {
                throw new NotSupportedException("The User tree does not support more than 1 level");
            }

            return UmbracoTree();
        }

        protected override TreeNode CreateRootNode(FormCollection queryStrings)
        {
            //create our root node based on DefaultTree
            var root = base.CreateRootNode(queryStrings);

            root.AddMenuItem<Umbraco.Cms.Web.Trees.MenuItems.Reload>();

            return root;
        }
    }
}
