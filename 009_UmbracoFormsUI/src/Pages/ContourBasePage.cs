/*
 * Base page for the Forms dialogs. It holds a license validator built from the product name and a
 * license-parameter XML block, and has the licensing UI inject a trial-mode notice before each
 * render.
 */
namespace Umbraco.Forms.UI.Pages
{
    using System.Web.UI;
    using System.Xml.XPath;

    /// <summary>
    /// A base page; currently only adds licensing methods.
    /// </summary>
    public class ContourBasePage : umbraco.BasePages.UmbracoEnsuredPage
    {
        /// <summary>
        /// Created once per page instance and passed to InjectTrialMessage on every render.
        /// </summary>
        Umbraco.Licensing.Validator _validator =
            new Umbraco.Licensing.Validator("UmbracoForms",
                "<EncryptedLicenseParameters>\r\n" +
                "\t                                      <ProductName>UmbracoForms</ProductName>\r\n" +
                "\t                                      <RSAKeyValue>\r\n" +
                "\t                                        <Modulus>YOUR_RSA_MODULUS</Modulus>\r\n" +
                "\t                                        <Exponent>AQAB</Exponent>\r\n" +
                "\t                                      </RSAKeyValue>\r\n" +
                "\t                                      <DesignSignature>YOUR_DESIGN_SIGNATURE</DesignSignature>\r\n" +
                "\t                                      <RuntimeSignature>YOUR_RUNTIME_SIGNATURE</RuntimeSignature>\r\n" +
                "\t                                      <KeyStrength>7</KeyStrength>\r\n" +
                "\t                                    </EncryptedLicenseParameters>");

        Umbraco.Licensing.LicenseInfo _licenseInfo = null;

        protected override void Render(HtmlTextWriter writer)
        {
            // The notice tells users that field data from submitted forms is not saved in trial
            // mode. The injection runs before base.Render writes the page, and it receives both
            // the validator and this page.
            Umbraco.Licensing.UI.InjectTrialMessage(
                this._validator,
                @"Umbraco Contour is running in
                                              trial mode - data from fields in submitted forms will not be saved. <a
                                              href='http://shop.example/redir/contourOrderFromTrial\'
                                              target='_blank'>Order the full version today!</a>",
                this);

            base.Render(writer);
        }
    }
}
