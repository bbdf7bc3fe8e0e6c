/*
 * Edits the prevalue source named by the guid query value: its name, its provider type and that
 * type's settings. It also lists the values the configured type produces. Page_Load rebuilds the
 * settings controls on every request where a type is selected, filling psSettings, and Save reads
 * psSettings when the click handler runs after Page_Load. Save reloads the stored source, replaces
 * its name and settings, and validates them through the type. It then either persists the source
 * and refreshes the values list or reports the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using umbraco.uicontrols;
using Umbraco.Forms.Core.Common;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.UI.Pages
{
    public partial class editPrevalues : ContourBasePage
    {
        private FieldPreValueSource ps;
        private FieldPreValueSourceType pst;
        /// <summary>
        /// Maps each setting key to the field setting type whose control renders it; Save copies
        /// each Value back into the source.
        /// </summary>
        private Dictionary<string, FieldSettingType> psSettings = new Dictionary<string, FieldSettingType>();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Throws if the guid query value is missing or is not a valid Guid.
            Guid prevalueSourceId = new Guid(Request["guid"]);

            using (var storage = new PrevalueSourceStorage())
            {
                this.ps = storage.GetPrevalueSource(prevalueSourceId);
            }

            if (!IsPostBack)
            {
                this.txtName.Text = ps.Name;
                // The empty value of the Choose entry is what the checks on SelectedValue treat as
                // no type selected.
                this.ddType.Items.Add(new System.Web.UI.WebControls.ListItem("Choose", ""));
                var providers = FieldPreValueSourceTypeProviderCollection.Instance.GetProviders();
                foreach (var provider in providers)
                {
                    // The provider with this fixed Id is left out of the type list.
                    if (provider.Id != new Guid("cc9f9b2a-a746-11de-9e17-681b56d89593")){
                        this.ddType.Items.Add(new System.Web.UI.WebControls.ListItem(provider.Name, provider.Id.ToString()));
                    }
                }

                if (this.ps.Type != null)
                    this.ddType.SelectedValue = this.ps.Type.Id.ToString();
            }

            // Runs on postbacks too, so the dynamic settings controls exist again before Save
            // reads their values.
            if(this.ddType.SelectedValue != "")
            {
                LoadSettings();

                LoadPrevalues();
            }
        }

        private void LoadPrevalues()
        {
            // A failure in any of these steps is caught, so panePrevalues is made visible only
            // after the values have bound.
            try
            {
                pst = FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(new Guid(ddType.SelectedValue));
                this.pst.LoadSettings(ps);
                rptPrevalues.DataSource = pst.GetPreValues(null);
                rptPrevalues.DataBind();

                panePrevalues.Visible = true;
            }
            catch
            {
            }
        }

        protected void LoadSettings()
        {
            // Must run once per request: psSettings is only ever added to, so a second call would
            // hit a duplicate key.
            this.pst = FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(new Guid(this.ddType.SelectedValue));

            this.paneDynamicSettings.Controls.Clear();
            paneDynamicSettings.Visible = true;

            var descriptionPanel = new umbraco.uicontrols.PropertyPanel();            
            descriptionPanel.ID = "FieldPreValueSourceTypeDescription_panel";

            var descriptionLiteral = new System.Web.UI.WebControls.Literal();
            descriptionLiteral.ID = "FieldPreValueSourceTypeDescription";
            descriptionLiteral.Text = "<em>" + pst.Description + "</em>";
            descriptionPanel.Text = "Description";
            descriptionPanel.Controls.Add(descriptionLiteral);

            this.paneDynamicSettings.Controls.Add(descriptionPanel);

            foreach (var kvp in pst.Settings())
            {
                FieldSettingType fst = kvp.Value.GetFieldSettingType();
                psSettings.Add(kvp.Key, fst);

                umbraco.uicontrols.PropertyPanel pp = new umbraco.uicontrols.PropertyPanel();
                pp.Text = kvp.Value.GetName();
                pp.Text += "<br/><small>" + kvp.Value.description + "</small>";
                // Spaces are stripped from the key for the panel ID, e.g. Connection String
                // becomes ConnectionString_panel.
                pp.ID = kvp.Key.Replace(" ", "") + "_panel";

                // A stored value for the key pre-fills the control; keys absent from the stored
                // settings leave fst.Value untouched.
                if (this.ps.Settings.ContainsKey(kvp.Key))
                    fst.Value = this.ps.Settings[kvp.Key];

                pp.Controls.Add(fst.RenderControl(kvp.Value, null));

                this.paneDynamicSettings.Controls.Add(pp);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Before version 7 the save action is an image button in the panel menu. From version
            // 7 on it is a styled Button added to the menu's first child control. Both routes end
            // in Save.
            if(!CompatibilityHelper.IsVersion7OrNewer)
            {
                var b = Panel1.Menu.NewImageButton();
                b.ImageUrl = umbraco.GlobalSettings.Path + "/images/editor/save.gif";
                b.ToolTip = "Save";
                b.Click += new System.Web.UI.ImageClickEventHandler(save_Click);
            }
            else {
                var newButton = new Button();
                newButton.CssClass = "btn btn-primary";
                newButton.Click += new EventHandler(b_Click);
                newButton.Text = "Save";
                newButton.ToolTip = "Save";
                Panel1.Menu.Controls[0].Controls.Add(newButton);
            }

            if (Config.IsInBeta())
            {
                // Shown only in beta builds; the client script opens a separate window and returns
                // false, so no postback occurs.
                var bugkknap = Panel1.Menu.NewImageButton();
                bugkknap.ID = "bugreport";
                bugkknap.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_bug.gif";
                bugkknap.ToolTip = "report bug";
                bugkknap.OnClientClick = "window.open('http://vendor.example/contour-bug-submission');return false;";
            }
        }
        void b_Click(object sender, EventArgs e)
        {
            Save();
        }

        void save_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            Save();
        }
        /// <summary>
        /// Works on a freshly loaded copy rather than the field set in Page_Load, and this storage
        /// is disposed only at the end of the method.
        /// </summary>
        private void Save(){
            Guid prevalueSourceId = new Guid(Request["guid"]);
            var storage = new PrevalueSourceStorage();
            FieldPreValueSource ps = storage.GetPrevalueSource(prevalueSourceId);

            ps.Name = this.txtName.Text;

            // Settings are replaced wholesale, so keys that the current type no longer defines are
            // dropped.
            ps.Settings.Clear();

            foreach (var kvp in this.psSettings)
            {
                ps.Settings.Add(kvp.Key, kvp.Value.Value);
            }

            List<Exception> exceptions = new List<Exception>();

            // With no type chosen, exceptions stays empty and the source is saved with its
            // previously stored type.
            if (ddType.SelectedValue != "")
            {
                ps.Type = FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(new Guid(ddType.SelectedValue));
                ps.Type.LoadSettings(ps);
                exceptions = ps.Type.ValidateSettings();

                foreach (var e1 in exceptions)
                {
                    // Each validation error is added to Panel1 as a hidden validator that has
                    // already failed and holds the message.
                    CustomValidator c = new CustomValidator();
                    c.Visible = false;
                    c.ErrorMessage = e1.Message;
                    c.IsValid = false;
                    Panel1.Controls.Add(c);
                }
            }

            if(exceptions.Count() == 0)
            {
                storage.UpdatePreValueSource(ps);
                this.LoadPrevalues();

                speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.save, "Prevalue source saved", "");
            }
            else
            {
                // The values list loaded earlier in Page_Load is hidden while the settings are
                // rejected.
                this.panePrevalues.Visible = false;
                speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.error, "Prevalue source not saved", "Settings are incorrect");
            }

            storage.Dispose();
        }
    }
}
