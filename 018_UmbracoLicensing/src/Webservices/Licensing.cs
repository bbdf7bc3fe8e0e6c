/*
 * Calls the licence shop's SOAP operations synchronously through SoapHttpClientProtocol. Each
 * public method passes its operation name and arguments to Invoke and casts the first element of
 * the returned array, which is the operation's return value. The attributes give each operation's
 * SOAP action and namespaces, and XmlSerializer uses the XmlType namespace on the partial License
 * and ProductLicense classes to read the replies.
 */
namespace Umbraco.Licensing.Webservices {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Synchronous SOAP 1.1 client of the licence shop (the same operations as LicensingSoapClient).
    /// </summary>
    [WebServiceBinding(Name="LicensingSoap", Namespace="http://umbraco.org/")]
    public class Licensing : SoapHttpClientProtocol {
        
        /// <summary>
        /// Sets the default endpoint; callers can assign Url again before calling.
        /// </summary>
        public Licensing() {
            this.Url = "https://shop.vendor.example/webservices/licensing.asmx";
        }
        
        /// <summary>
        /// Document-literal wrapped: the arguments are sent as child elements of one wrapper
        /// element in the service namespace.
        /// </summary>
        [SoapDocumentMethod("http://umbraco.org/ListLicenses", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public License[] ListLicenses(string username, string password, string productId) {
            // Invoke finds the operation by this name among the client's methods, so the string
            // must match the C# method name, and the argument order must match the parameter list.
            return (License[])this.Invoke("ListLicenses", new object[] { username, password, productId })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/GetLicense", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public License GetLicense(string username, string password, int licenseId) {
            // This operation takes an int id, while GetProductLicense takes a string id.
            return (License)this.Invoke("GetLicense", new object[] { username, password, licenseId })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/GetProductLicense", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ProductLicense GetProductLicense(string username, string password, string licenseId) {
            // The licenseId string here is the product licence's string id.
            return (ProductLicense)this.Invoke("GetProductLicense", new object[] { username, password, licenseId })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/DownloadLicense", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string DownloadLicense(string username, string password, int licenseId, int productId) {
            // Returns the licence as a string, as the service sends it.
            return (string)this.Invoke("DownloadLicense", new object[] { username, password, licenseId, productId })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/GenerateLicenseByDomain", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GenerateLicenseByDomain(string username, string password, int licenseId, int productId, string domain) {
            // The domain is sent as one more wrapped argument after the two ids.
            return (string)this.Invoke("GenerateLicenseByDomain", new object[] { username, password, licenseId, productId, domain })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/DownloadLicenseWithId", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string DownloadLicenseWithId(string username, string password, string licenseId, string productId) {
            // The same download as DownloadLicense, keyed by string ids instead of ints.
            return (string)this.Invoke("DownloadLicenseWithId", new object[] { username, password, licenseId, productId })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/GenerateProductLicenseByDomain", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GenerateProductLicenseByDomain(string username, string password, string licenseId, string productId, string domain) {
            // Takes the same string ids as DownloadLicenseWithId, plus the domain.
            return (string)this.Invoke("GenerateProductLicenseByDomain", new object[] { username, password, licenseId, productId, domain })[0];
        }
        
        [SoapDocumentMethod("http://umbraco.org/ListProductLicenses", RequestNamespace="http://umbraco.org/", ResponseNamespace="http://umbraco.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ProductLicense[] ListProductLicenses(string username, string password, string productId) {
            // Returns the product licences as an array, cast from the first Invoke result.
            return (ProductLicense[])this.Invoke("ListProductLicenses", new object[] { username, password, productId })[0];
        }
    }
    
    /// <summary>
    /// XmlSerializer (used by the proxy) ignores the data contract, so the namespace is given here as well.
    /// </summary>
    [XmlType(Namespace="http://umbraco.org/")]
    public partial class License {
        
        /// <summary>The licence configuration under the name the callers use (ConfigXML).</summary>
        [XmlIgnore]
        public string Configuration {
            // Reads and writes ConfigXML directly; XmlIgnore keeps this property out of the
            // serialized XML, so the value is not written twice.
            get { return this.ConfigXML; }
            set { this.ConfigXML = value; }
        }
    }
    
    [XmlType(Namespace="http://umbraco.org/")]
    public partial class ProductLicense {
        
        /// <summary>String id of the product licence, passed as licenseId to DownloadLicenseWithId and GenerateProductLicenseByDomain.</summary>
        public string UniqueIdentifier { get; set; }
    }
}
