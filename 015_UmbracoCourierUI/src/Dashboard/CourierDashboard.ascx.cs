/*
 * Drives the license and setup panel of the Courier dashboard. Page_Load flags an invalid
 * non-trial license, caches the typed profile login and password in ViewState, and on first load
 * shows the register pane in trial mode and the installation pane while the database table is
 * missing. Fetching licenses fills licensesList from the remote licensing service. Choosing one
 * downloads it if it is already configured, or else reveals the domain panel whose button
 * generates one for that domain. Both paths write the result through saveLicense, and both read
 * the credentials back from ViewState, so the fetch step must have posted back first.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Services;
using System.Xml;
using Umbraco.Courier.Core.Licensing;
using umbraco.presentation.umbracobase;
using Umbraco.Courier.UI.Application;
using Umbraco.Licensing.Webservices;
using Panel = System.Web.UI.WebControls.Panel;

namespace Umbraco.Courier.UI.Dashboard
{
    using Licensing = Umbraco.Licensing.Webservices.Licensing;
    public partial class CourierDashboard : System.Web.UI.UserControl
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            //message reagrding licence status
            if (!InfralutionLicensing.IsTrial() && !InfralutionLicensing.IsValid())
            {
                expressNotice.type = umbraco.uicontrols.Feedback.feedbacktype.error;
                expressNotice.Text = " <p>\r\n" +
                                    "                                        This license does not appear to be valid for this website, please ensure that you are using the right license.\r\n" +
                                    "                                        </p>";
            }

            //cache orgprofile
            if (ViewState["orgProfileLogin"] == null)
            {
                // Runs only while no login is cached, so once a login is stored, later edits to
                // either box are ignored; an empty box stores nothing for that key.
                if (login.Text != "") this.ViewState["orgProfileLogin"] = login.Text;
                if (password.Text != "") this.ViewState["orgProfilePw"] = password.Text;
            }

            if (!this.IsPostBack)
            {
                //toggle visibility of registration info
                register.Visible = InfralutionLicensing.IsTrial();

               //toggle visibility of register info box

                InstallHelper install = new InstallHelper();
                // The pane stays visible exactly while the table is missing, so its button has
                // work to do.
                this.installation.Visible = !(install.DatabaseTableExists());
               
            }

        }

 

        protected void getLicensesButton_Click(object sender, EventArgs e)
        {
            try
            {
                Licensing _License = new Licensing();
                _License.Url = "https://vendor.example/webservices/licensing.asmx";
                // The call uses the credentials as typed, not the ViewState copies.
                License[] licenses = _License.ListLicenses(login.Text, password.Text, "umbracoCourier");

                foreach (License license in licenses)
                {
                    // Label used when the license has no configuration or no licenseBinding node.
                    string displayName = "Available domain license (unconfigured)";
                    if (license.Configured && license.Configuration != null)
                    {
                        // A parse failure returns from the whole handler: items already added stay
                        // in the list, but the empty-list check and the panel switch below are
                        // skipped.
                        try
                        {
                            XmlDocument configuration = new XmlDocument();
                            configuration.LoadXml(license.Configuration);
                            if (configuration.SelectSingleNode("//licenseBinding") != null)
                            {
                                // The label takes the text of the first child of the first
                                // licenseBinding node, so a configuration holding
                                // <licenseBinding>abc</licenseBinding> shows "License configured
                                // for 'abc'".
                                displayName = string.Format("License configured for '{0}'", configuration.SelectSingleNode("//licenseBinding").FirstChild.Value);
                            }
                        }
                        catch
                        {
                            //parse issue means impropper license most likely - we'll just exit to not cause other problems.
                            return;
                        }
                    }
                    // The id is compared as a string, and only this one value gets the Express
                    // suffix.
                    if (license.ProductId.ToString() == "6213")
                    {
                        displayName += " <small>(Express version)</small>";
                    }
                    // The item value is the license id; both click handlers below send it back to
                    // the service as licensesList.SelectedValue.
                    System.Web.UI.WebControls.ListItem item = new System.Web.UI.WebControls.ListItem(displayName, license.Id.ToString());
                    licensesList.Items.Add(item);
                }

                if (!licenses.Any())
                {
                    // With no licenses the login panel stays visible, so the user can retry with
                    // other credentials.
                    licenseFeedback.Text = "<h4>No available licenses</h4>\r\n" +
                                                    "                    <p>You do currently not have any licenses on this profile which can be used</p>";
                    licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
                }
                else
                {
                    // Swapping the panels moves the user on to choose from the filled list.
                    licensingLogin.Visible = false;
                    listLicenses.Visible = true;
                }
            }
            catch
            {
                // Any exception in the try block, not only a network failure, ends up here with
                // this message.
                licenseFeedback.Text = "<h4>Couldn't connect to vendor.example</h4>\r\n" +
                                        "                <p>This could be because your credentials are wrong or because you're not online.</p>";
                licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
            }
        }

        protected void generateLicense_Click(object sender, EventArgs e)
        {
            Licensing _License = new Licensing();
            _License.Url = "https://vendor.example/webservices/licensing.asmx";
            // The product is fetched again by the selected license id, this time with the cached
            // credentials.
            ProductLicense product = _License.GetProductLicense(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), licensesList.SelectedValue);

            //generate new license
            if (!product.Configured)
            {
                // The new license is bound to whatever is in domainOrIp and is keyed by the
                // product's UniqueIdentifier.
                string newLicense = _License.GenerateProductLicenseByDomain(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), product.UniqueIdentifier, "umbracoCourier", domainOrIp.Text);
                // On failure saveLicense has already set its own error feedback, so nothing else
                // is shown here.
                if (this.saveLicense(newLicense))
                {
                    configureLicense.Visible = false;
                    licenseFeedback.Text = "<h4>License configured</h4><p>The license have been downloaded from vendor.example and added to your website</p>" +
                                            "<p>Trial mode is now turned off, and you can start using all included funtionality without limits</p>";
                    licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.success;
                }
            }
            else
            {
                // An already configured product leaves the domain panel showing.
                configureLicense.Visible = true;

            }

        }

        protected void chooseLicense_Click(object sender, EventArgs e)
        {
            try
            {
                // The list is hidden before the remote calls, so it stays hidden whether they
                // succeed or fail.
                listLicenses.Visible = false;

                Licensing _License = new Licensing();
                _License.Url = "https://vendor.example/webservices/licensing.asmx";
                ProductLicense product = _License.GetProductLicense(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), licensesList.SelectedValue);
                if (product.Configured)
                {
                    // A configured product already carries its binding, so it is downloaded as is
                    // instead of generated.
                    string  newLicense = _License.DownloadLicenseWithId(ViewState["orgProfileLogin"].ToString(), ViewState["orgProfilePw"].ToString(), product.UniqueIdentifier, "umbracoCourier");
                    if (this.saveLicense(newLicense))
                    {
                        licenseFeedback.Text = "<h4>License configured</h4><p>The license have been downloaded from vendor.example and added to your website</p>" +
                                                "<p>Trial mode is now turned off, and you can start using all included funtionality without limits</p>";
                        licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.success;
                    }
                }
                else
                {
                    // An unconfigured product needs a domain first; the revealed panel's button
                    // runs generateLicense_Click.
                    configureLicense.Visible = true;
                    
                }
            }
            catch (Exception ex)
            {
                // The exception text is HTML-encoded before it goes inside the pre block, so it
                // shows as literal text.
                licenseFeedback.Text = "<h4>The license could not be retrieved</h4>" +
                                        "<p>You must download it from vendor.example manually</p>" + 
                                        "<p><pre style='font-size:10px'>" + System.Web.HttpUtility.HtmlEncode(ex.Message) + "</pre></p>";
                licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
                
            }
        }

        private Boolean saveLicense(string licenseContent) 
        {
            try
            {
                // The root-relative path maps into the application's bin folder, and CreateText
                // overwrites any license file already there.
                string licenseFile = Server.MapPath("/bin/UmbracoCourier.lic");
                TextWriter tw = File.CreateText(licenseFile);
                tw.Write(licenseContent);
                tw.Close();
                return true;
            }
            catch
            {
                licenseFeedback.Text = "<h4>Error saving license file</h4><p>Couldn't save license file to /bin/UmbracoCourier.lic, probably due to insufficient permission settings.<br /><br />You can either fix the permission settings (might need to consult your administrator) or <a href=\"http://vendor.example/profile/options/contour\" target=\"_blank\">download the license file from vendor.example</a> and copy it to your /bin folder manually.</p>";
                licenseFeedback.type = umbraco.uicontrols.Feedback.feedbacktype.error;
                // False tells the callers to skip their success message.
                return false;
            }
        }


        protected void OnInstallDatabaseTablesClick(object sender, EventArgs e)
        {
            InstallHelper install = new InstallHelper();
            // Installs only when the table is missing, then checks again so the pane hides only if
            // the install actually created it.
            if (!install.DatabaseTableExists())
            {
                install.InstallDatabase();
                this.installation.Visible = !(install.DatabaseTableExists());
            }
        }
    }
}
