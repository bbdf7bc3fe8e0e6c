namespace Umbraco.Licensing.Webservices {
    using System.Xml.Serialization;
    using System;
    using System.Xml.Schema;
    using System.Threading.Tasks;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://umbraco.org/", ConfigurationName="Umbraco.Licensing.Webservices.LicensingSoap")]
    public interface LicensingSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/GetLicense", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GetLicenseResponse> GetLicenseAsync(Umbraco.Licensing.Webservices.GetLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/GetProductLicense", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GetProductLicenseResponse> GetProductLicenseAsync(Umbraco.Licensing.Webservices.GetProductLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/DownloadLicense", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.DownloadLicenseResponse> DownloadLicenseAsync(Umbraco.Licensing.Webservices.DownloadLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/GenerateLicenseByDomain", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GenerateLicenseByDomainResponse> GenerateLicenseByDomainAsync(Umbraco.Licensing.Webservices.GenerateLicenseByDomainRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/DownloadLicenseWithId", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.DownloadLicenseWithIdResponse> DownloadLicenseWithIdAsync(Umbraco.Licensing.Webservices.DownloadLicenseWithIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/GenerateProductLicenseByDomain", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainResponse> GenerateProductLicenseByDomainAsync(Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/ListLicenses", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.ListLicensesResponse> ListLicensesAsync(Umbraco.Licensing.Webservices.ListLicensesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://umbraco.org/ListProductLicenses", ReplyAction="*")]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.ListProductLicensesResponse> ListProductLicensesAsync(Umbraco.Licensing.Webservices.ListProductLicensesRequest request);
    }
}
