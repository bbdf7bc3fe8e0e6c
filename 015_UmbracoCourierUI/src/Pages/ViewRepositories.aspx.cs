/*
 * Binds the list of repositories, sorted by alias, to a repeater on the first request of this
 * licensed page. Light licenses skip the binding, so the repeater stays empty. ExpressVersionPage
 * is assigned before base.OnInit, so it is already set when the base initialization runs.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using umbraco.uicontrols;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Licensing;
using Umbraco.Courier.UI.Trees;

namespace Umbraco.Courier.UI.Pages
{
    public class ViewRepositories : CourierBaseLicensedPage
    {
        protected UmbracoPanel panel;
        protected Pane paneResult;
        protected Literal txtResult;
        protected Pane paneRepoRevisions;
        protected Repeater rp_revisions;

        protected override void OnInit(EventArgs e)
        {
            this.ExpressVersionPage = UIConfiguration.SimpleLocationsPage;

            base.OnInit(e);

            // Slim versions of Courier powered by Express licenses do not have locations
            if (!IsPostBack && !InfralutionLicensing.IsLight())
            {
                using (var ctx = new ExecutionContext())
                {
                    var revisionStorage = new Umbraco.Courier.Core.Storage.RepositoryStorage(ctx);

                    // ToList runs the query while the execution context is still open, so the
                    // repeater never enumerates against a disposed context.
                    var repositories = revisionStorage.GetAll().OrderBy(f => f.Alias).ToList();

                    rp_revisions.DataSource = repositories;
                    rp_revisions.DataBind();
                }
            }
        }


    }
}
