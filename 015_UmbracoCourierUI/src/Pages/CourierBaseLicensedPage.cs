/*
 * Base for pages that, after the shared license check and trial notice, redirect light-edition
 * installs to ExpressVersionPage, which defaults to the configured license error page and each
 * page may override.
 */
using System;
using Umbraco.Courier.Core.Licensing;

namespace Umbraco.Courier.UI.Pages
{
    public class CourierBaseLicensedPage : CourierBasePage
    {
        private string m_ExpressVersionPage = UIConfiguration.LicenseErrorPage;
        public string ExpressVersionPage
        {
            get { return m_ExpressVersionPage; }
            set { m_ExpressVersionPage = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //redirect to Licnese error page if Express version
            if (InfralutionLicensing.IsLight())
            {
                Response.Redirect(ExpressVersionPage);    
            }
        }
    }
}
