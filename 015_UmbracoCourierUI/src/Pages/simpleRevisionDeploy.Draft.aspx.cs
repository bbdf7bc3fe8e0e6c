/*
 * Binds a drop-down to item providers that offer system items and pass the DenyUsage security
 * check, the same filter SimpleRevisionDeploy uses. Unlike that page, the binding runs on every
 * request, postbacks included, and adds no prompt entry. The selection-changed handler only writes
 * a literal string to the response.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using umbraco.uicontrols;
using Umbraco.Courier.Core;
using Umbraco.Courier.UI.Security;
using Umbraco.Courier.UI.Trees;
using Umbraco.Courier.UI.Utilities;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.UI.Pages
{
    public class simpleRevisionDeploy : CourierBasePage
    {
        protected UmbracoPanel panel;
        protected Pane p_deploy;
        protected DropDownList ddl_types;
        protected Pane p_info;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Rebinding on every postback replaces the list's items each time, so the bound list
            // is recreated from the providers on each request.
            using (var ctx = new ExecutionContext())
            {
                var types = ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx).Where(p => p.AvailableSystemItems().Count > 0 && !CourierSecurity.ValidateNegativeSetting(CourierSecurity.BuildKey(p.Id, UserProviderSettings.DenyUsage)));
                ddl_types.DataSource = types;
                ddl_types.DataTextField = "Name";
                ddl_types.DataValueField = "Id";
                ddl_types.DataBind();
            }
        }

        protected void ddProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            Response.Write("what the fuck");
        }

        private void ShowAvailableItems()
        {

        }
    }
}
