/*
 * Edits Courier security settings for the user given by the userid request value. OnInit adds a
 * save button and records whether that user's applications include the courier section. Page_Load
 * builds one checkbox for each UserSettings property that has a UserSetting attribute, hiding
 * courier-only settings from users without that section, and adds a ProviderSecurity control for
 * every item provider. The save handler clears the user's stored settings, writes back each
 * checkbox and lets each provider control save itself. The controls are rebuilt on every request,
 * postbacks included, so the save handler finds them in its two lists.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.BasePages;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.UI.Security;
using Umbraco.Courier.UI.Usercontrols;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;
using ProviderSecurity = Umbraco.Courier.UI.Usercontrols.ProviderSecurity;

namespace Umbraco.Courier.UI.Pages {
    public class editCourierSecurity : CourierBasePage {
        #region Private Members
        /// <summary>
        /// Set in OnInit, which runs before Page_Load reads it.
        /// </summary>
        private bool userHasAccesToCourierSection = false;
        /// <summary>
        /// Filled in Page_Load and read by saveSettings_Click, which runs later in the same
        /// postback.
        /// </summary>
        private List<CheckBox> settings = new List<CheckBox>();
        private List<Control> providerSettings = new List<Control>();
        #endregion

        #region Controls
        protected umbraco.uicontrols.UmbracoPanel panel;
        protected umbraco.uicontrols.Pane paneSettings;
        protected umbraco.uicontrols.Pane phProviderSettings;
        #endregion

        #region Overrides
        override protected void OnInit(EventArgs e) {

            base.OnInit(e);

            ImageButton save = panel.Menu.NewImageButton();
            save.ToolTip = "Save";
            save.Click += new ImageClickEventHandler(saveSettings_Click);

            // A missing userid converts to 0; a non-numeric value makes Convert.ToInt32 throw a
            // FormatException.
            int userId = Convert.ToInt32(Request["userid"]);
            umbraco.BusinessLogic.User user = new umbraco.BusinessLogic.User(userId);
            // Aliases are wrapped in semicolons, for example ";content;courier;". Searching for
            // ";courier;" then matches only the whole alias, not a longer one that begins with
            // "courier".
            string userSections = ";";
            foreach (umbraco.BusinessLogic.Application app in user.Applications) {
                userSections = userSections + app.alias + ";";
            }
            userHasAccesToCourierSection = userSections.Contains(";courier;");
        }

        protected void Page_Load(object sender, EventArgs e) {
            System.Reflection.PropertyInfo[] properties = typeof(UserSettings).GetProperties();
            foreach (System.Reflection.PropertyInfo p in properties) {
                var attributes = p.GetCustomAttributes(typeof(UserSetting), true);

                if (attributes.Length > 0) {

                    // A setting is shown if it does not need the courier section, or if it does
                    // and the user has access to that section.
                    if ((((UserSetting)attributes[0]).needsAccessToCourierSection && userHasAccesToCourierSection) || ((UserSetting)attributes[0]).needsAccessToCourierSection == false){
                        var securityControlPanel = new umbraco.uicontrols.PropertyPanel();
                        securityControlPanel.Text = ((UserSetting)attributes[0]).name;
                        securityControlPanel.Text += "<br/><small>" + ((UserSetting)attributes[0]).description + "</small>";
                        var settingCheckBox = new CheckBox();
                        // The property name is used both as the control ID and as the key written
                        // on save.
                        settingCheckBox.ID = p.Name;
                        
                        // Stored values are read only on first load; on postback the checkbox
                        // keeps the state the user posted.
                        if (!IsPostBack) {
                           
                            // set value
                            settingCheckBox.Checked = ((UserSetting)attributes[0]).negativeSetting ? CourierSecurity.ValidateNegativeSetting(Request["userid"], p.Name) :  CourierSecurity.ValidateSetting(Request["userid"], p.Name);

                        }
                        securityControlPanel.Controls.Add(settingCheckBox);
                        this.settings.Add(settingCheckBox);
                        paneSettings.Controls.Add(securityControlPanel);
                    }
                }
            }

            using (ExecutionContext executionContext = new ExecutionContext()) {
                var providers = ItemProviderCollection.Instance.GetProviders(executionContext);

                foreach (var provider in providers) {

                    // Each provider gets its own instance of the ProviderSecurity user control,
                    // loaded from a fixed virtual path.
                    Control providerControl = new UserControl().LoadControl("/umbraco/plugins/courier/usercontrols/ProviderSecurity.ascx");
                    var providerSecurity = (ProviderSecurity)providerControl;

                    providerSecurity.ProviderName = provider.Name;
                    providerSecurity.ProviderDescription = provider.Description;
                    providerSecurity.ProviderGuid = provider.Id;
                    providerSecurity.UserHasAccessToCourierSection = userHasAccesToCourierSection;

                    phProviderSettings.Controls.Add(providerControl);

                    this.providerSettings.Add(providerControl);
                }
            }
        }
        #endregion

        #region EventHandlers, Form Events
        private void saveSettings_Click(object sender, ImageClickEventArgs e) {

            using (var saveSettings = new UserSettingsStorage()) {
                // Clearing first means only the settings shown on this page remain stored, each
                // written as the string "True" or "False".
                saveSettings.ClearSettings(Request["userid"]);

                foreach (var settingCheckBox in this.settings) {
                    saveSettings.InsertSetting(Request["userid"], settingCheckBox.ID, settingCheckBox.Checked.ToString());
                }

                foreach (var providerControl in this.providerSettings) {
                    ((ProviderSecurity)providerControl).SaveSettings();
                }
            }
            ((BasePage)this.Page).speechBubble(BasePage.speechBubbleIcon.save, "Security Settings saved", "");
        }
        #endregion

    }
}
