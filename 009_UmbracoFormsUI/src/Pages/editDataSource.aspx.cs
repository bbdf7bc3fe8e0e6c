/*
 * Edits a form data source named by the "guid" query value: its name, its provider type and the
 * settings that type declares. OnInit builds a Settings tab, with a save control that calls Save,
 * and a Forms tab. Page_Load reads the data source. On first load it fills the name, the type list
 * and the list of forms bound to the data source. On every load with a type selected, LoadSettings
 * rebuilds one input per type setting and records it in dsSettings. Save copies those inputs back,
 * validates them through the type, and stores the data source only when validation finds no
 * errors.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using umbraco.BasePages;
using umbraco.uicontrols;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Extensions;
using umbraco.cms.presentation.Trees;
using umbraco;


namespace Umbraco.Forms.UI.Pages
{
    public partial class editDataSource : ContourBasePage
    {
        /// <summary>
        /// Maps each setting key to the input LoadSettings built for it, and Save reads the current
        /// values from here. It stays empty unless LoadSettings ran earlier in the same request.
        /// </summary>
        private Dictionary<string, Core.FieldSettingType> dsSettings = new Dictionary<string, Core.FieldSettingType>();
        private FormDataSource ds;
        private FormDataSourceType dst;
        protected void Page_Load(object sender, EventArgs e)
        {
            // new Guid throws when "guid" is missing or malformed. The storage is disposed as soon
            // as the data source is read.
            Guid guid = new Guid(Request["guid"]);
            DataSourceStorage dss = new DataSourceStorage();
            ds = dss.GetDataSource(guid);
            dss.Dispose();
            if (!IsPostBack)
            {
                txtName.Text = ds.Name;

                // The empty-valued "Choose" item stands for no type, and LoadSettings runs only
                // when a non-empty value is selected.
                ddType.Items.Add(new ListItem("Choose", ""));
                foreach (FormDataSourceType type in FormDataSourceTypeProviderCollection.Instance.GetProviders())
                {
                    ddType.Items.Add(new ListItem(type.Name, type.Id.ToString()));
                }
                if (ds.Type != null)
                {
                    ddType.SelectedValue = ds.Type.Id.ToString();
                    ds.Type.LoadSettings(ds);
                    // The create-form and forms panes appear only when the stored settings pass
                    // the type's validation with no errors.
                    if (ds.Type.ValidateSettings().Count == 0)
                    {
                        paneCreateForm.Visible = true;
                        paneForms.Visible = true;
                    }
                }
                FormStorage fs = new FormStorage();


                // Only forms whose DataSource id matches this data source's id, compared as
                // strings, are listed.
                rptForms.DataSource = fs.GetAllForms().FindAll(form => form.DataSource.ToString() == ds.Id.ToString());
                rptForms.DataBind();

                fs.Dispose();

            }
            // This runs on postbacks too, so the dynamic setting inputs exist again before the
            // click handler reads them. A type newly picked in the list gets its own inputs.
            if (ddType.SelectedValue != "")
            {
                LoadSettings();
            }
        }

        protected void LoadSettings()
        {
            dst = FormDataSourceTypeProviderCollection.Instance.GetProvider(new Guid(ddType.SelectedValue));

            // Clearing first keeps inputs from a previously chosen type out of the pane.
            paneDynamicSettings.Controls.Clear();
            paneDynamicSettings.Visible = true;


            //CUSTOM PANE

		PropertyPanel pDescription = new PropertyPanel();
		pDescription.ID = "DataSourceTypeDescription_panel";
		Literal l = new Literal();
		l.ID = "DataSourceTypeDescription";
		l.Text = "<em>" + dst.Description + "</em>";
		pDescription.Text = "Description";
		pDescription.Controls.Add(l);

		paneDynamicSettings.Controls.Add(pDescription);


            // Each setting gets a panel titled with its name and small description, with the key
            // plus "_panel" as its ID.
            foreach (KeyValuePair<string, Umbraco.Forms.Core.Attributes.Setting> k in dst.Settings())
            {
                var s = k.Value.GetFieldSettingType();


                dsSettings.Add(k.Key, s);
                PropertyPanel pSetting = new PropertyPanel();
                pSetting.Text = k.Value.GetName();
                pSetting.Text = pSetting.Text + "<br/><small>" + k.Value.description + "</small>";
                pSetting.ID = k.Key + "_panel";
                // Stored values prefill the input; for keys the data source lacks, Value is left
                // untouched.
                if (ds.Settings.ContainsKey(k.Key)) s.Value = ds.Settings[k.Key];
                pSetting.Controls.Add(s.RenderControl(k.Value, null));
                paneDynamicSettings.Controls.Add(pSetting);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            TabPage tp1 = TabView1.NewTabPage("Settings");
            tp1.Controls.Add(valSum);
            tp1.Controls.Add(paneMainSettings);
            tp1.Controls.Add(paneDynamicSettings);
            tp1.Controls.Add(paneCreateForm);
            ImageButton save;
            Button b;
            // Before version 7, save is an image button in the tab menu. From version 7 on it is a
            // styled Button added to the menu's first child control. Both paths call Save.
            if (!Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
            {
                save = tp1.Menu.NewImageButton();
                save.ImageUrl = umbraco.GlobalSettings.Path + "/images/editor/save.gif";
                save.ToolTip = "Save";
                save.Click += new System.Web.UI.ImageClickEventHandler(this.save_Click);
            }
            else
            {
                b = new Button();
                b.CssClass = "btn btn-primary";
                b.Click += new EventHandler(this.b_Click);
                b.Text = "Save";
                b.ToolTip = "Save";
                tp1.Menu.Controls[0].Controls.Add(b);
            }
          
            
            ImageButton bugreport;
            // Beta builds add a button that opens a bug report page in a new window and cancels
            // the postback.
            if (Config.IsInBeta())
            {
                bugreport = tp1.Menu.NewImageButton();
                bugreport.ID = "bugreport";
                bugreport.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_bug.gif";
                bugreport.ToolTip = "report bug";
                bugreport.OnClientClick = "window.open('http://support.example/contour-bug-submission');return false;";
            }
            TabPage tp2 = TabView1.NewTabPage("Forms");
            tp2.Controls.Add(paneForms);
        }


        void b_Click(object sender, EventArgs e)
        {
            Save();
        }

        void save_Click(object sender, ImageClickEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Re-reads the data source from storage rather than reusing the one loaded in Page_Load.
        /// It then replaces the name and all settings with the values held in dsSettings and
        /// validates them through the selected type.
        /// </summary>
        private void Save()
        {
            Guid guid = new Guid(Request["guid"]);
            DataSourceStorage dss = new DataSourceStorage();
            FormDataSource ds = dss.GetDataSource(guid);
            ds.Name = txtName.Text;
            ds.Settings.Clear();
            foreach (KeyValuePair<string, Core.FieldSettingType> g in dsSettings)
            {
                ds.Settings.Add(g.Key, g.Value.Value);
            }
            // With no type selected, nothing is written to storage and no message is shown.
            if (ddType.SelectedValue != "")
            {
                ds.Type = FormDataSourceTypeProviderCollection.Instance.GetProvider(new Guid(ddType.SelectedValue));
                ds.Type.LoadSettings(ds);
                List<Exception> l = ds.Type.ValidateSettings();
                if (l.Count == 0)
                {
                    paneCreateForm.Visible = true;
                    paneForms.Visible = true;
                    dss.UpdateDataSource(ds);
                    ((BasePage)Page).speechBubble(BasePage.speechBubbleIcon.save, "Datasource saved", "");
                }
                else
                {
                    // Each error becomes a CustomValidator that is already marked invalid and
                    // carries the error's message. Setting Visible to false keeps the validator
                    // itself from drawing.
                    foreach (Exception error in l)
                    {
                        CustomValidator cv = new CustomValidator();
                        cv.ErrorMessage = error.Message;
                        cv.IsValid = false;
                        cv.Visible = false;
                        TabView1.Controls.Add(cv);
                    }
                    paneCreateForm.Visible = false;
                    paneForms.Visible = false;
                    ((BasePage)Page).speechBubble(BasePage.speechBubbleIcon.error, "Datasource not saved", "Settings contained errors");
                }

            }
            dss.Dispose();
        }
    }
}
