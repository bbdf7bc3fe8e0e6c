/*
 * Lets a user pick an item type and then browse that type's system items. On the first request the
 * drop-down is filled with item providers that offer at least one system item and are not excluded
 * by the DenyUsage security check. A blank prompt entry sits at the top. When the selection
 * changes to a real provider, ShowAvailableItems points the item selector at that provider's Id
 * and shows it together with its placeholder.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using umbraco.uicontrols;
using Umbraco.Courier.Core;
using Umbraco.Courier.UI.Security;
using Umbraco.Courier.UI.Trees;
using Umbraco.Courier.UI.Usercontrols;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Storage;


namespace Umbraco.Courier.UI.Pages
{
    public class SimpleRevisionDeploy : System.Web.UI.Page
    {
        protected UmbracoPanel panel;
        protected Pane p_deploy;
        protected DropDownList ddl_types;
        protected PlaceHolder ph_items;
        protected SystemItemSelector systemItemSelector;
        protected Pane p_info;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The list is bound only on the first request, so the posted selection is not rebound
            // away before ddProviders_SelectedIndexChanged reads it.
            if (!this.Page.IsPostBack)
            {
               
                using (var ctx = new ExecutionContext())
                {
                    var types = Core.ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx).Where(p => p.AvailableSystemItems().Count > 0 && !CourierSecurity.ValidateNegativeSetting(CourierSecurity.BuildKey(p.Id, UserProviderSettings.DenyUsage)));
                    ddl_types.DataSource = types;
                    ddl_types.DataTextField = "Name";
                    ddl_types.DataValueField = "Id";
                    ddl_types.DataBind();
                    // The prompt's empty value is what the empty-SelectedValue checks below treat
                    // as "nothing chosen".
                    ddl_types.Items.Insert(0, new ListItem("Select item type", string.Empty));
                }
            }
        }

        protected void ddProviders_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(ddl_types.SelectedValue))
            {
                ShowAvailableItems();
            }
        }

        /// <summary>
        /// Shows or hides the selector and the placeholder together; the chosen provider Id becomes
        /// the selector's ParentID.
        /// </summary>
        private void ShowAvailableItems()
        {
            if (!string.IsNullOrEmpty(ddl_types.SelectedValue))
            {
                systemItemSelector.Visible = true;
                systemItemSelector.LinkList = true;
                systemItemSelector.ParentID = ddl_types.SelectedValue;
                ph_items.Visible = true;
             
            }
            else
            {
                systemItemSelector.Visible = false;
                ph_items.Visible = false;
            }
            
        }

        
    }
}
