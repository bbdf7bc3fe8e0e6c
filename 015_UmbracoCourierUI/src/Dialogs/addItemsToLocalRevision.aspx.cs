/*
 * Dialog for choosing an item type and browsing its items to add to a local revision. On first
 * load the dropdown lists every provider the current user is not denied, under an empty
 * placeholder, and a providerId request value can preselect one. Any selection toggles
 * SystemItemSelector and passes it the chosen provider id. RenderItemChildren binds each item's
 * children, again taken from the selected provider.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.UI.Security;
using umbraco.uicontrols;

namespace Umbraco.Courier.UI.Dialogs
{
    public partial class addItemsToLocalRevision : Pages.CourierBaseLicensedPage 
    {
        protected void ddProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowAvailableItems();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // CourierBasePage.OnLoad reads this flag after its own base.OnLoad call returns, and
            // then skips both the trial notice and the error notice.
            HideTrialNotice = true;

            if (!Page.IsPostBack)
            {
                using (var ctx = new Courier.Core.ExecutionContext())
                {
                    // A provider is left out when ValidateNegativeSetting returns true for the key
                    // made from its id and the DenyUsage setting.
                    var itemProviders =
                        from p in ItemProviderCollection.Instance.GetProviders(ctx)
                        where !Security.CourierSecurity.ValidateNegativeSetting(
                            Security.CourierSecurity.BuildKey(p.Id,
                                                              Security.UserProviderSettings.DenyUsage))
                        select p;
                    foreach (var provider in itemProviders)
                        ddProviders.Items.Add(new ListItem(provider.Name, provider.Id.ToString()));

                    // The placeholder's empty value is what ShowAvailableItems treats as no
                    // selection.
                    ddProviders.Items.Insert(0, new ListItem("Select item type", string.Empty));

                    if (!string.IsNullOrEmpty(Request["providerId"]))
                    {
                        ddProviders.SelectedValue = Request["providerId"];
                        ShowAvailableItems();
                    }
                }
            }
        }

        private void ShowAvailableItems()
        {
            if (!string.IsNullOrEmpty(ddProviders.SelectedValue))
            {
                SystemItemSelector.Visible = true;

                // The selector receives the provider id as a string, the same value
                // RenderItemChildren parses into a Guid.
                SystemItemSelector.ParentID = ddProviders.SelectedValue;
            }

            else
            {
               SystemItemSelector.Visible = false;
            }
        }


        protected void RenderItemChildren(object sender, RepeaterItemEventArgs e)
        {
            var systemItem = (Courier.Core.SystemItem)e.Item.DataItem;

            if (systemItem.HasChildren)
            {
                var rpChild = (Repeater)e.Item.FindControl("rpChildren");
                // The children of this item, from the selected provider.
                rpChild.DataSource = ItemProviderCollection.Instance.GetProviderAvailableSystems(new Guid(ddProviders.SelectedValue), systemItem.ItemId);
                rpChild.DataBind();
            }
        }        
    }
}
