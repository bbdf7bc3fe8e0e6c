/*
 * Back-office dashboard actions for product licenses. LicenseStatus renders the local license
 * state as reported by the core validator. GetLicenses and InstallLicenses call a remote licensing
 * web service with the email and password the user posts. GetLicenses lists the account's
 * licenses, and InstallLicenses downloads the chosen ones into .lic files in the site's bin
 * folder. Each read of LicenseService builds a fresh client, which the action disposes when it is
 * done.
 */
namespace Umbraco.Forms.MVC.Controllers.Dashboard {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;
    using Umbraco.Forms.MVC.Models;
    using Umbraco.Licensing.Webservices;
    using Umbraco.Cms.Web.Editors;


    /// <summary>
    /// The license dashboard controller.
    /// </summary>
    public class LicenseDashboardController : Controller
    {
        /// <summary>
        /// The license status.
        /// </summary>
        /// <returns>
        /// The System.Web.Mvc.ActionResult.
        /// </returns>
        [ChildActionOnly]
        public PartialViewResult LicenseStatus()
        {
            var validator = Umbraco.Forms.Core.Licensing.GetValidator();

            validator.Check();
            ViewBag.IsTrial = validator.IsTrial();
            ViewBag.Domains = validator.GetValidDomains();

            return this.PartialView("ContourLicensingDashboard");
        }

        public JsonResult InstallLicenses(LicenseUserModel user)
        {
            var service = this.LicenseService;
            var result = new List<string>();
            // Only entries the user marked for install are processed. Each one sits in its own try
            // block, so one failure does not stop the rest.
            foreach (var license in user.Licenses.Where(x => x.Install == true))
            {
                try
                {
                    var l = string.Empty;
                    // With UpdateBinding set, a license is generated for the posted domains;
                    // otherwise the existing license is downloaded unchanged.
                    if (license.UpdateBinding)
                    {
                        l = service.GenerateLicenseByDomain(user.Email, user.Password, license.ID, 6201, license.Domains);
                    }
                    else
                    {
                        l = service.DownloadLicense(user.Email, user.Password, license.ID, 6201);
                    }

                    // An empty reply is skipped and adds no message to the result.
                    if (!string.IsNullOrEmpty(l))
                    {
                        // Dots become underscores in the file name, so a binding of example.com is
                        // written to umbracoForms_example_com.lic.
                        if (!saveLicense(l, license.Domains.Replace('.', '_')))
                        {
                            result.Add(license.Domains + " Could not be saved.");
                        };
                    }
                   
                }
                catch(Exception ex)
                {
                    result.Add(ex.ToString());
                }
            }
            service.Dispose();

            // The client receives a list of error texts, and an empty list means no save or
            // service call failed.
            return this.Json(result);
        }

        private bool saveLicense(string licenseContent, string domain)
        {
            try
            {
                var path = Server.MapPath("/bin/umbracoForms_" + domain + ".lic");
                // CreateText overwrites any existing file with the same name.
                var tw = System.IO.File.CreateText(path);
                tw.Write(licenseContent);
                tw.Close();
                return true;
            }
            catch
            {
                // Any error, such as missing write permission, is reported as false rather than
                // thrown.
                return false;
            }
        }

        public JsonResult GetLicenses(LicenseUserModel user)
        {
            try
            {
                var licenses = new List<LicenseDescription>();
                var service = this.LicenseService;
                foreach (License l in service.ListLicenses(user.Email, user.Password, "6201"))
                {
                    licenses.Add(new LicenseDescription() {ID = l.Id, Domains = l.Binding, Configured = l.Configured});
                }
                
                service.Dispose();

                // The fetched licenses replace whatever list the posted model carried, and the
                // whole model is sent back.
                user.Licenses = licenses;

                return this.Json(user);
            }
            catch
            {
                // Every exception, including network or service failures, is reported with this
                // same credentials message.
                return this.Json("Wrong email or password");
            }
        }

        /// <summary>
        /// Gets the license service.
        /// </summary>
        /// <value>
        /// The license service.
        /// </value>
        private Licensing LicenseService {
            get {
                return new Licensing {
                    Url = "http://licensing.example/webservices/licensing.asmx"
                };
            }
        }
    }
}
