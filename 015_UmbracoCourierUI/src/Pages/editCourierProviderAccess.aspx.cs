/*
 * Lets an admin pick which item providers a user is denied, with one checkbox per provider, for
 * the user given by the userid request value. On the first request each checkbox is ticked
 * according to CourierSecurity.ValidateNegativeSetting for that provider's deny-usage key. The
 * Save button, added to the panel menu in OnInit, writes one setting per provider from the
 * checkbox state.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using umbraco.BusinessLogic;
using Umbraco.Courier.UI.Security;

namespace Umbraco.Courier.UI.Pages
{
    public class editCourierProviderAccess : CourierBasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            using (var ctx = new ExecutionContext())
            {
                // Convert.ToInt32 returns 0 for a missing userid and throws FormatException for
                // one that is not numeric.
                int uid = Convert.ToInt32(Request["userid"]);

                User u = new User(uid);

                if (!Page.IsPostBack)
                {
                    // Bound on the first request only, so the posted ticks reach the Save click.
                    cbl_providers.DataSource = Core.ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx);
                    cbl_providers.DataTextField = "Name";
                    cbl_providers.DataValueField = "Id";
                    cbl_providers.DataBind();
                    // The providers are fetched again so that each checkbox, already bound by Id,
                    // can be found by that Id and set.
                    var providers = Core.ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx);
                    System.Web.UI.WebControls.ListItem item;
                    string settingKey;
                    foreach (Core.ItemProvider provider in providers)
                    {
                        item = new System.Web.UI.WebControls.ListItem(provider.Name, provider.Id.ToString());
                        settingKey = CourierSecurity.BuildKey(provider.Id, UserProviderSettings.DenyUsage);
                        Response.Write(settingKey + " " + CourierSecurity.ValidateSetting(Request["userid"], settingKey));
                        // The key pairs the provider Id with DenyUsage and must match the key that
                        // saveSettings_Click builds.
                        cbl_providers.Items.FindByValue(provider.Id.ToString()).Selected = CourierSecurity.ValidateNegativeSetting(Request["userid"], settingKey);
                    }
                }
            }
            
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The button is created during init so that it exists again on postback and its Click
            // handler can be raised.
            ImageButton saveSettings = panel.Menu.NewImageButton();
            saveSettings.ToolTip = "Save";
            saveSettings.Click += new ImageClickEventHandler(saveSettings_Click);
        }

        void saveSettings_Click(object sender, ImageClickEventArgs e)
        {
            User u = new User(Convert.ToInt32(Request["userid"]));
            using (UserSettingsStorage ss = new UserSettingsStorage())
            {
                foreach (System.Web.UI.WebControls.ListItem item in cbl_providers.Items)
                {
                    // The checkbox value is the provider Id, so parsing it back gives the same key
                    // that Page_Load checked. The stored value is "True" or "False", from
                    // bool.ToString.
                    string settingKey = CourierSecurity.BuildKey(Guid.Parse(item.Value), UserProviderSettings.DenyUsage);
                    ss.UpdateSetting(u.Id, settingKey, item.Selected.ToString());
                }
            }

            ((umbraco.BasePages.BasePage)this.Page).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.save, "Security Settings saved", "");
        }

        #region Designer Declarations
        protected global::umbraco.uicontrols.UmbracoPanel panel;

        protected global::umbraco.uicontrols.Pane phProviderSettings;

        protected global::System.Web.UI.WebControls.CheckBoxList cbl_providers;
        #endregion
    }
}
