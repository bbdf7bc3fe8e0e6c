/*
 * Back-office dashboard controller that shows the site's license state and fetches and installs
 * licenses from a remote licensing web service. GetLicenses lists the account's licenses into the
 * user model it returns as JSON. InstallLicenses takes that model back, downloads or generates
 * content for each license flagged Install, and hands it to saveLicense, which writes a file under
 * /bin named after the license's domains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Editors;
using Umbraco.Forms.MVC.Models;
using System.IO;

namespace Umbraco.Forms.MVC.Controllers.Dashboard
{
	[Editor("3DC07B68-509F-43A2-B71C-58CFA36B7CFF")]
    public class LicenseDashboardEditorController : StandardEditorController
    {
		public LicenseDashboardEditorController(IBackOfficeRequestContext requestContext) : base(requestContext)
		{}

        /// <summary>
        /// Can only be rendered as a child action from within another view, not requested directly.
        /// </summary>
        [ChildActionOnly]
        public PartialViewResult LicenseStatus()
		{
			var validator = Umbraco.Forms.Core.Licensing.GetValidator();
			validator.Check();

			ViewBag.IsTrial = validator.IsTrial();
			ViewBag.Domains = validator.GetValidDomains();

			return PartialView("ContourLicensingDashboard");
		}

        public JsonResult InstallLicenses(LicenseUserModel user)
        {
            Umbraco.Licensing.Webservices.Licensing ls = LicenseService;

            List<string> errorMessages = new List<string>();

			// Only licenses the user marked for install are processed. A failure on one adds a
			// message and moves on to the next.
			foreach (LicenseDescription license in user.Licenses.Where(x => x.Install))
			{
				try
				{
					var licenseContent = string.Empty;
					// UpdateBinding asks the service to generate a license bound to the given
					// domains; otherwise the existing license is downloaded as is.
					if (license.UpdateBinding)
					{
						licenseContent = ls.GenerateLicenseByDomain(user.Email, user.Password, license.ID, 6201, license.Domains);
					}
					else
					{
						licenseContent = ls.DownloadLicense(user.Email, user.Password, license.ID, 6201);
					}
					
					if (!string.IsNullOrEmpty(licenseContent) && !this.saveLicense(licenseContent, license.Domains.Replace('.','_')))
					{
						errorMessages.Add(license.Domains + " Could not be saved.");
					}
				}
				catch (Exception ex)
				{
					errorMessages.Add(ex.ToString());
				}
			}

			ls.Dispose();
			
			// An empty list means no step reported an error.
			return Json(errorMessages);
		}

		private bool saveLicense(string licenseContent, string domain)
		{
			try
			{
				var binPath = Path.GetFullPath(Server.MapPath("/bin/")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				var FilePath = Path.GetFullPath(Server.MapPath("/bin/umbracoForms_" + domain + ".lic"));
				// The resolved file must sit directly in bin, so a domain string that resolves
				// elsewhere, such as one containing "../", makes the save return false.
				if (!string.Equals(Path.GetDirectoryName(FilePath), binPath, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				TextWriter tw = System.IO.File.CreateText(FilePath);
				tw.Write(licenseContent);
				tw.Close();

				return true;
			}
			catch
			{
				// Any exception becomes false, which the caller reports as "Could not be saved."
				return false;
			}
		}

        public JsonResult GetLicenses(LicenseUserModel user)
        {
            try
            {
				var licenses = new List<LicenseDescription>();

				var ls = LicenseService;

                foreach (var item in ls.ListLicenses(user.Email, user.Password, "6201"))
                {
                    licenses.Add(new LicenseDescription()
                    {
                        ID = item.Id,
                        Domains = item.Binding,
                        Configured = item.Configured
                    });
                }

				ls.Dispose();

				user.Licenses = licenses;

                return Json(user);
            }
			catch
            {
                // Any failure, not only bad credentials, produces this message.
                return Json("Wrong email or password");
            }
        }

        private Umbraco.Licensing.Webservices.Licensing LicenseService
        {
            get
            { 
                // A new client is created on each access, so callers keep one instance and dispose
                // it themselves.
                return new Umbraco.Licensing.Webservices.Licensing() { Url = "http://vendor.example/webservices/licensing.asmx" }; 
            }
        }

    }
}
