/*
 * Edits one user's Courier settings for one provider as checkboxes, with the user taken from the
 * userid request value. Page_Load creates a checkbox for each property of UserProviderSettings
 * that carries a UserSetting attribute. Properties that need access to the Courier section are
 * skipped unless UserHasAccessToCourierSection is true. Stored values are read only on the first
 * request. SaveSettings writes every checkbox back under a key built from ProviderGuid and the
 * property name.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.uicontrols;
using Umbraco.Courier.Core;
using System.Reflection;
using Umbraco.Courier.UI.Security;

namespace Umbraco.Courier.UI.Usercontrols
{
    public class ProviderSecurity : UserControl
    {
        protected Literal name;
        protected PlaceHolder paneProvider;

        public String ProviderName { get; set; }
        public Guid ProviderGuid { get; set; }
        public string ProviderDescription { get; set; }
        public bool UserHasAccessToCourierSection { get; set; }

        private List<CheckBox> settings = new List<CheckBox>();

        protected void Page_Load(object sender, EventArgs e)
        {
            name.Text = this.ProviderName;

            var props = typeof(UserProviderSettings).GetProperties();
            foreach (PropertyInfo p in props)
            {
                var data = p.GetCustomAttributes(typeof(UserSetting), true);

                if (data.Length > 0)
                {
                    // Only the first UserSetting attribute of a property is read.
                    if (!((UserSetting)data[0]).needsAccessToCourierSection || this.UserHasAccessToCourierSection == true)
                    {

                        UserSetting property = (UserSetting)data[0];
                        PropertyPanel pp = new PropertyPanel();
                        pp.Text = property.name;
                        pp.Text = pp.Text + "<br/><small>" + property.description + "</small>";

                        CheckBox cp = new CheckBox();
                        // The ID is the property name. SaveSettings rebuilds the storage key from
                        // it, so reading and saving use the same key.
                        cp.ID = p.Name;

                        if (!IsPostBack)
                        {
                            //Lookup the current value in the database

                            string key = CourierSecurity.BuildKey(this.ProviderGuid, p.Name);

                            // Settings marked negative are read with ValidateNegativeSetting
                            // instead of ValidateSetting.
                            if (property.negativeSetting)
                            {
                                cp.Checked = CourierSecurity.ValidateNegativeSetting(Request["userid"], key);
                            }
                            else
                            {
                                cp.Checked = CourierSecurity.ValidateSetting(Request["userid"], key);
                            }
                            
                        }


                        pp.Controls.Add(cp);
                        // The list is filled only by Page_Load, so SaveSettings on the same
                        // request must run after it or it saves nothing.
                        this.settings.Add(cp);

                        this.paneProvider.Controls.Add(pp);
                    }
                }
            }
        }

        public void SaveSettings()
        {
            using (var storage = new UserSettingsStorage())
            {
                foreach (CheckBox cb in this.settings)
                {
                    string key = CourierSecurity.BuildKey(this.ProviderGuid, cb.ID);

                    // Every box is written, changed or not, and its value is stored as the text of
                    // bool.ToString.
                    storage.InsertSetting(Request["userid"], key, cb.Checked.ToString());
                }
            }
        }

    }
}
