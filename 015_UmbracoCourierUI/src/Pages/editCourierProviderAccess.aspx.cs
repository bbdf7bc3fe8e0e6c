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
                int uid = Convert.ToInt32(Request["userid"]);

                User u = new User(uid);

                if (!Page.IsPostBack)
                {
                    // Bound on the first request only, so the posted ticks reach the Save click.
                    cbl_providers.DataSource = Core.ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx);
                    cbl_providers.DataTextField = "Name";
                    cbl_providers.DataValueField = "Id";
                    cbl_providers.DataBind();
                    var userSettings = Core.ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx);
                    System.Web.UI.WebControls.ListItem item;
                    string userSetting;
                    foreach (Core.ItemProvider provider in userSettings)
                    {
                        item = new System.Web.UI.WebControls.ListItem(provider.Name, provider.Id.ToString());
                        userSetting = CourierSecurity.BuildKey(provider.Id, UserProviderSettings.DenyUsage);
                        Response.Write(userSetting + " " + CourierSecurity.ValidateSetting(Request["userid"], userSetting));
                        cbl_providers.Items.FindByValue(provider.Id.ToString()).Selected = CourierSecurity.ValidateNegativeSetting(Request["userid"], userSetting);
                    }
                }
            }
            
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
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
                    string userSetting = CourierSecurity.BuildKey(Guid.Parse(item.Value), UserProviderSettings.DenyUsage);
                    ss.UpdateSetting(u.Id, userSetting, item.Selected.ToString());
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
