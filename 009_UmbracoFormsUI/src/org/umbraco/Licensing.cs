/*
 * A SOAP client proxy where each method sends its arguments in order as the wrapped, literal
 * request of the named operation, then casts the first element of the reply to its return type.
 * License is the type the XML serializer fills from reply elements in the same namespace. Every
 * call is synchronous and blocks until the service answers or the request fails.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Umbraco.Forms.UI.org.umbraco
{
    /// <summary>
    /// Synchronous SOAP 1.1 client of the licence shop at the address of the setting
    /// Umbraco_Forms_UI_org_umbraco_Licensing.
    /// </summary>
    [WebServiceBinding(Name = "LicensingSoap", Namespace = "http://umbraco.org/")]
    public class Licensing : SoapHttpClientProtocol
    {
        public Licensing()
        {
            // The endpoint comes from application settings, so it can be changed without
            // recompiling; Url can still be overwritten after construction.
            this.Url = Properties.Settings.Default.Umbraco_Forms_UI_org_umbraco_Licensing;
        }

        /// <summary>
        /// The request and response must carry exactly these action and namespace names for the
        /// service to match them.
        /// </summary>
        [SoapDocumentMethod("http://umbraco.org/ListLicenses", RequestNamespace = "http://umbraco.org/", ResponseNamespace = "http://umbraco.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public License[] ListLicenses(string username, string password, string productId)
        {
            // Invoke returns the return value first, followed by any out values, so element 0 is
            // the result; a SOAP fault from the service surfaces as a SoapException.
            return (License[])this.Invoke("ListLicenses", new object[] { username, password, productId })[0];
        }

        [SoapDocumentMethod("http://umbraco.org/GetLicense", RequestNamespace = "http://umbraco.org/", ResponseNamespace = "http://umbraco.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public License GetLicense(string username, string password, int licenseId)
        {
            return (License)this.Invoke("GetLicense", new object[] { username, password, licenseId })[0];
        }

        [SoapDocumentMethod("http://umbraco.org/DownloadLicense", RequestNamespace = "http://umbraco.org/", ResponseNamespace = "http://umbraco.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string DownloadLicense(string username, string password, int licenseId, int productId)
        {
            // The returned string is whatever the service sends back; no parsing happens here.
            return (string)this.Invoke("DownloadLicense", new object[] { username, password, licenseId, productId })[0];
        }

        /// <summary>
        /// Same call shape as DownloadLicense, with the domain added as the last wrapped parameter.
        /// </summary>
        [SoapDocumentMethod("http://umbraco.org/GenerateLicenseByDomain", RequestNamespace = "http://umbraco.org/", ResponseNamespace = "http://umbraco.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GenerateLicenseByDomain(string username, string password, int licenseId, int productId, string domain)
        {
            return (string)this.Invoke("GenerateLicenseByDomain", new object[] { username, password, licenseId, productId, domain })[0];
        }
    }

    /// <summary>A licence of the shop profile; Configuration holds its binding XML once configured.</summary>
    [XmlType(Namespace = "http://umbraco.org/")]
    public class License
    {
        public int Id { get; set; }
        public bool Configured { get; set; }
        /// <summary>
        /// The wire element is named ConfigXML, so the property name and the XML name differ on
        /// purpose.
        /// </summary>
        [XmlElement("ConfigXML")]
        public string Configuration { get; set; }
    }
}
