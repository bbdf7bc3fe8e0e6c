/*
 * Back-office dashboard where a user creates forms, browses the forms they may access and, in
 * trial mode, fetches and installs a license. On the first request it shows or hides panes by
 * trial status and permissions, fills the template list and binds the accessible forms sorted by
 * name. The license flow spans several postbacks: credentials are kept in view state, licenses are
 * listed, one is chosen and either downloaded or generated for a domain, and the file is written
 * to the bin folder. Creating a form imports a template or builds a minimal one, grants a
 * non-admin creator access, then opens the form editor.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;

using businesslogic = umbraco.BusinessLogic;
using umbraco.cms.businesslogic.web;
using System.Collections.Generic;
using System.Data;

namespace Umbraco.Forms.UI.Dashboard
{
    public class FormsDashboard : System.Web.UI.UserControl
    {
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected umbraco.uicontrols.Pane register;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel6;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected umbraco.uicontrols.Feedback licenseFeedback;
        /// <summary>
        /// The license handlers show these panels in turn: first the login, then the license list,
        /// then the domain configuration.
        /// </summary>
        protected Panel licensingLogin;
        protected TextBox login;
        protected TextBox password;
        protected Button getLicensesButton;
        protected Panel listLicenses;
        protected RadioButtonList licensesList;
        protected Button chooseLicense;
        protected Panel configureLicense;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel7;
        protected TextBox domainOrIp;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Button generateLicenseButton;
        protected umbraco.uicontrols.Pane bugreportpane;
        protected umbraco.uicontrols.Pane createpane;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel3;
        protected TextBox txtCreate;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel4;
        /// <summary>
        /// Item order matters here: index 0 means no template, and index k maps to template file
        /// k-1.
        /// </summary>
        protected ListBox formTemplate;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel5;
        protected Button btnCreate;
        protected umbraco.uicontrols.Pane pane_browse;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel2;
        protected Repeater Repeater1;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Remember login and pw
            if (ViewState["orgProfileLogin"] == null)
            {
                // This runs before the click handlers, so credentials typed for getLicensesButton
                // are captured on that postback. Later handlers read them from view state after
                // the login panel is hidden. It only runs while no login is stored, so once a
                // login is saved neither value is replaced.
                if (this.login.Text != "")
                {
                    ViewState["orgProfileLogin"] = this.login.Text;
                }
                if (this.password.Text != "")
                {
                    ViewState["orgProfilePw"] = this.password.Text;
                }
            }

            // Pane visibility and the lists are set only on the first request. Postbacks keep them
            // through view state.
            if (!IsPostBack)
            {

                // The register pane, which holds the license flow, appears only in trial mode.
                this.register.Visible = Configuration.IsTrial;
                this.bugreportpane.Visible = Config.IsInBeta();

                // For users who can't manage forms, the create pane is hidden and the template
                // list is never filled.
                if (!Security.CanCurrentUserManageForms())
                {
                    this.createpane.Visible = false;
                }
                else
                {
                    foreach (string template in Config.GetTemplates())
                    {
                        this.formTemplate.Items.Add(new ListItem(template, template));
                    }
                }

                // List forms
                FormStorage fs = new FormStorage();
                List<Form> listOfForms = new List<Form>();
                // Every form from storage is sorted by name, then filtered one by one through the
                // per-form access check.
                foreach (Form form in fs.GetAllForms(false).OrderBy(f => f.Name).ToList())
                {
                    if (Security.HasAccessToForm(form.Id))
                    {
                        listOfForms.Add(form);
                    }
                }

                this.Repeater1.DataSource = listOfForms;
                Repeater1.DataBind();
                fs.Dispose();

                // An empty list hides the browse pane entirely instead of showing an empty
                // repeater.
                if (listOfForms.Count == 0) this.pane_browse.Visible = false;
            }
        }

        protected void getLicensesButton_Click(object sender, EventArgs e)
        {
            try
            {
                org.umbraco.Licensing lc = new org.umbraco.Licensing();
                // Queries the licensing web service with the typed credentials. Any failure here,
                // including bad credentials or no connection, falls to the outer catch and shows
                // the connection message.
                var licenses = lc.ListLicenses(this.login.Text, this.password.Text, "6201");
                foreach (org.umbraco.License license in licenses)
                {
                    // This default label stays unless the license is configured and its
                    // configuration XML holds a licenseBinding element. In that case the element's
                    // first child text is quoted in the label.
                    string configurationDescription = "Available domain license (unconfigured)";
                    if (license.Configured)
                    {
                        if (license.Configuration != null)
                        {
                            // If the configuration XML can't be parsed, the inner catch returns
                            // from the whole handler. Licenses after this one are then not listed
                            // and the panels are not switched.
                            try
                            {
                                XmlDocument licenseConfig = new XmlDocument();
                                licenseConfig.LoadXml(license.Configuration);
                                if (licenseConfig.SelectSingleNode("//licenseBinding") != null)
                                {
                                    configurationDescription = string.Format("License configured for '{0}'", licenseConfig.SelectSingleNode("//licenseBinding").FirstChild.Value);
                                }
                            }
                            catch { return; }
                        }
                    }

                    // Each item's value is the license id, which chooseLicense_Click parses back
                    // to an int.
                    ListItem li = new ListItem(configurationDescription, license.Id.ToString());
                    licensesList.Items.Add(li);
                }

                // With no licenses, the login panel stays visible and an error is shown. Otherwise
                // the login panel gives way to the license list.
                if (licenses.Count() == 0)
                {
                    this.licenseFeedback.Text = @"<h4>No available licenses</h4>
                    <p>You do currently not have any licenses on this profile which can be used with Umbraco Contour</p>";
                    this.licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
                }
                else
                {
                    this.licensingLogin.Visible = false;
                    this.listLicenses.Visible = true;
                }
            }
            catch
            {
                this.licenseFeedback.Text = @"<h4>Couldn't connect to umbraco.org</h4>
                <p>This could be because your credentials are wrong or because you're not online.</p>";
                this.licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
            }
        }

        protected void chooseLicense_Click(object sender, EventArgs e)
        {
            try
            {
                // The list is hidden first, so after any failure below the user sees only the
                // error feedback.
                this.listLicenses.Visible = false;
                org.umbraco.Licensing lc = new org.umbraco.Licensing();
                // Credentials come from view state because the login fields are hidden by now. A
                // missing entry makes ToString throw, and the catch shows the error with the
                // exception text.
                var license = lc.GetLicense(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), int.Parse(licensesList.SelectedValue));
                // A configured license is downloaded ready to use. An unconfigured one first needs
                // a domain or IP, so the configuration panel is shown and Button1_Click finishes
                // the job.
                if (license.Configured)
                {
                    var licenseFile = lc.DownloadLicense(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), license.Id, 6201);
                    // If saving fails, saveLicense has already set its own error feedback, so
                    // nothing more is done here.
                    if (saveLicense(licenseFile))
                    {
                        this.licenseFeedback.Text = @"<h4>License configured</h4><p>The license have been downloaded from umbraco.org and added to your website</p><p>Umbraco Contour should now be out of trial mode, you can continue using the forms, workflows and other items already added</p>";
                        this.licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.success;
                    }

                }
                else
                {
                    this.configureLicense.Visible = true;
                }
            }
            catch (Exception ex)
            {
                this.licenseFeedback.Text = @"<h4>The license could not be retrieved</h4><p>You must download it from umbraco.org manually</p><p><pre style='font-size:10px'>" + ex.ToString() + "</pre></p>";
                this.licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
            }
        }

        private bool saveLicense(string licenseContent)
        {
            try
            {
                // Mapped from the site root, so the file lands in the application's bin folder as
                // umbracoForms.lic. CreateText replaces any existing file.
                string path = Server.MapPath("/bin/umbracoForms.lic");
                System.IO.TextWriter tw = System.IO.File.CreateText(path);
                tw.Write(licenseContent);
                tw.Close();
                return true;
            }
            catch
            {
                // Sets its own error feedback and returns false, so callers skip their success
                // step.
                this.licenseFeedback.Text = @"<h4>Error saving license file</h4><p>Couldn't save license file to /bin/umbracoForms.lic, probably due to insufficient permission settings.<br /><br />You can either fix the permission settings (might need to consult your administrator) or <a href=""http://umbraco.org/profile/options/umbraco-contour"" target=""_blank"">download the license file from umbraco.org</a> and copy it to your /bin folder manually.</p>";
                this.licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
                return false;
            }
        }


        protected void Button1_Click(object sender, EventArgs e)
        {
            org.umbraco.Licensing lc = new org.umbraco.Licensing();
            // Reads the chosen license again with the stored credentials. If it is still
            // unconfigured, the service generates a license bound to the typed domain or IP, and
            // that license is saved.
            var license = lc.GetLicense(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), int.Parse(licensesList.SelectedValue));
            if (!license.Configured)
            {
                var licenseFile = lc.GenerateLicenseByDomain(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), license.Id, 6201, domainOrIp.Text);
                if (saveLicense(licenseFile))
                {
                    // The configuration panel closes only when the file was saved. On failure it
                    // stays open with saveLicense's error.
                    this.configureLicense.Visible = false;
                }
            }
            else
            {
                this.configureLicense.Visible = true;
            }
        }


        protected void btnCreate_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name does nothing at all.
            if (this.txtCreate.Text.Trim().Length > 0)
            {
                Form f = null;
                // Index 0 means no template. Index k loads template file k-1, so choosing index 1
                // imports the first .ucf file, renamed to the typed name and stored.
                if (formTemplate.SelectedIndex > 0)
                {
                    f = Config.GetFormTemplateAndInsert(formTemplate.SelectedIndex - 1, this.txtCreate.Text);
                }
                else
                {
                    // Without a template, a minimal form is built: one page holding one fieldset,
                    // both captioned with the form name.
                    f = Form.Create();
                    Core.Page p = Core.Page.CreatePage();
                    p.Caption = this.txtCreate.Text;
                    FieldSet fs = FieldSet.Create();
                    fs.Caption = this.txtCreate.Text;
                    p.FieldSets.Add(fs);
                    f.Pages.Add(p);

                    f.Name = this.txtCreate.Text;
                    // A fresh Guid is assigned before the insert. The security row and the editor
                    // link below both use it.
                    f.Id = System.Guid.NewGuid();

                    FormStorage fStorage = new FormStorage();

                    // The stored form replaces f, so later steps use what storage returned.
                    f = fStorage.InsertForm(f, false);

                    if (formTemplate.SelectedIndex > 0)
                    {
                        fStorage.UpdateForm(f);
                    }

                    fStorage.Dispose();

                }

                // Give access to forms for current user (also to a form made from a template)
                var existingUser = umbraco.BusinessLogic.User.GetCurrent();
                // Admins are skipped. Any other current user gets a stored security row that
                // grants access to the new form and allows it in the editor.
                if (existingUser != null)
                {
                    if (!existingUser.IsAdmin())
                    {
                        UserFormSecurity security = new UserFormSecurity();
                        security.Form = f.Id;
                        security.User = existingUser.Id.ToString();
                        security.HasAccess = true;
                        security.AllowInEditor = true;
                        security.SecurityType = Core.Enums.FormSecurityType.Default;
                        UserFormSecurityStorage userFormSecStorage = new UserFormSecurityStorage();
                        userFormSecStorage.InsertUserFormSecurity(security);
                        userFormSecStorage.Dispose();
                    }
                }

                // On version 7 or newer, script sets the parent window's location to the framed
                // editor route. Older versions redirect this page directly.
                if (CompatibilityHelper.IsVersion7OrNewer)
                {
                    // UrlEncode gives lowercase escapes, so each slash becomes %2f and is then
                    // escaped again to %252F. For example,
                    // "plugins/umbracoContour/editForm.aspx?guid=X" becomes
                    // "plugins%252FumbracoContour%252FeditForm.aspx%3fguid%3dX", while '?' and '='
                    // stay single-encoded.
                    string escapedUrl = HttpUtility.UrlEncode("plugins/umbracoContour/editForm.aspx?guid=" + f.Id.ToString()).Replace("%2f", "%252F");
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "Redirect", "window.parent.location='../#/contour/framed/" + escapedUrl + "';", true);
                }
                else
                    Response.Redirect("plugins/umbracoContour/editForm.aspx?guid=" + f.Id.ToString());

            }
        }

    }
}
