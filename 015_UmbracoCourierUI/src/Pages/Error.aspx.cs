/*
 * Shows license details and the last application error held in the cache. When the validator has a
 * validated license, its company, product with version, serial, and licensed domains and IPs are
 * written into the page. An exception cached under "CourierAppError" is then shown with its
 * message, full text and each inner exception, and removed so it appears once. If that exception
 * is not one of the license exception types, the page is retitled "Application Error" and the
 * license sections are hidden.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using umbraco.BasePages;
using Umbraco.Courier.Core.Licensing;
using Umbraco.Licensing;
using Umbraco.Licensing.Exceptions;

namespace Umbraco.Courier.UI.Pages {
    public class LicenseError : UmbracoEnsuredPage {
        protected umbraco.uicontrols.UmbracoPanel panel1;
        protected umbraco.uicontrols.Pane pane1;
        protected Literal errorHeader;
        protected PlaceHolder licenseIntro;
        protected PlaceHolder licenseInfo;
        protected Literal company;
        protected Literal product;
        protected Literal serial;
        protected Literal rest;
        protected PlaceHolder errorInfo;
        protected Literal errorMsg;

        protected void Page_Load(object sender, EventArgs e) {

            EncryptedLicense eLicense = InfralutionLicensing.getValidator().ValidatedLicense;
            if (eLicense != null) {
                licenseInfo.Visible = true;

                LicenseInfo license = LicenseInfo.GetLicenseInfo(eLicense);

                company.Text = license.Company;
                product.Text = license.ProductName + " " + license.ProductVersion;
                serial.Text = license.SerialNumber;

                string output = "";
                // Domains are listed before IPs, each as an li element; if there are neither, rest
                // is set to an empty string.
                foreach (string domain in license.Domains) {
                    output += "<li>Domain: " + domain + "</li>";
                }
                foreach (string ip in license.IPs) {
                    output += "<li>IP: " + ip + "</li>";
                }
                rest.Text = output;

            }

            object ex = HttpRuntime.Cache.Get("CourierAppError");

            if (ex != null) {

                // A non-license error hides both license sections, including licenseInfo, even if
                // it was just made visible above.
                if (!this.isLicenseError(ex)) {
                    this.panel1.Text = "Application Error";
                    this.pane1.Text = "";
                    this.licenseIntro.Visible = false;
                    this.licenseInfo.Visible = false;
                }

                this.errorInfo.Visible = true;

                Exception tempErr = (Exception)ex;
                
                this.errorHeader.Text = "<p class='text-error'>" + tempErr.Message + "</p>";
                this.errorMsg.Text = umbraco.library.ReplaceLineBreaks(tempErr.ToString());

                // Follows the InnerException chain to its end. For A wrapping B wrapping C, the
                // output is A's full text, then B's message and text, then C's.
                while( (tempErr = tempErr.InnerException) != null) {
                    this.errorMsg.Text += "<p class='text-error'>" + tempErr.Message + "</p><br/>";
                    this.errorMsg.Text += umbraco.library.ReplaceLineBreaks(tempErr.ToString());

                }

                

                // Removing the entry means a reload of the page no longer shows this error.
                HttpRuntime.Cache.Remove("CourierAppError");
            }


        }

        /// <summary>
        /// List.Contains compares Type objects exactly, so subclasses of these three exception
        /// types are not treated as license errors.
        /// </summary>
        private bool isLicenseError(object ex) {

            List<Type> licenseExceptions = new List<Type>() {
                typeof(TrialLicenseException),
                typeof(InvalidLicenseException),
                typeof(LicenseFileNotFound)
            }; 

            return licenseExceptions.Contains(ex.GetType());
        }
    }
}
