namespace Umbraco.Licensing.Webservices
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public class LicensingSoapClient : System.ServiceModel.ClientBase<LicensingSoap>, LicensingSoap
    {
        public enum EndpointConfiguration
        {
            LicensingSoap,
            LicensingSoap12,
        }

        public LicensingSoapClient(EndpointConfiguration endpointConfiguration) :
                base(LicensingSoapClient.GetBindingForEndpoint(endpointConfiguration), LicensingSoapClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public LicensingSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) :
                base(LicensingSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public LicensingSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) :
                base(LicensingSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public LicensingSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GetLicenseResponse> Umbraco.Licensing.Webservices.LicensingSoap.GetLicenseAsync(Umbraco.Licensing.Webservices.GetLicenseRequest request)
        {
            return base.Channel.GetLicenseAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GetLicenseResponse> GetLicenseAsync(string username, string password, int licenseId)
        {
            Umbraco.Licensing.Webservices.GetLicenseRequest inValue = new Umbraco.Licensing.Webservices.GetLicenseRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.GetLicenseRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.licenseId = licenseId;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).GetLicenseAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GetProductLicenseResponse> Umbraco.Licensing.Webservices.LicensingSoap.GetProductLicenseAsync(Umbraco.Licensing.Webservices.GetProductLicenseRequest request)
        {
            return base.Channel.GetProductLicenseAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GetProductLicenseResponse> GetProductLicenseAsync(string username, string password, string licenseId)
        {
            Umbraco.Licensing.Webservices.GetProductLicenseRequest inValue = new Umbraco.Licensing.Webservices.GetProductLicenseRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.GetProductLicenseRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.licenseId = licenseId;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).GetProductLicenseAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.DownloadLicenseResponse> Umbraco.Licensing.Webservices.LicensingSoap.DownloadLicenseAsync(Umbraco.Licensing.Webservices.DownloadLicenseRequest request)
        {
            return base.Channel.DownloadLicenseAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.DownloadLicenseResponse> DownloadLicenseAsync(string username, string password, int licenseId, int productId)
        {
            Umbraco.Licensing.Webservices.DownloadLicenseRequest inValue = new Umbraco.Licensing.Webservices.DownloadLicenseRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.DownloadLicenseRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.licenseId = licenseId;
            inValue.Body.productId = productId;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).DownloadLicenseAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GenerateLicenseByDomainResponse> Umbraco.Licensing.Webservices.LicensingSoap.GenerateLicenseByDomainAsync(Umbraco.Licensing.Webservices.GenerateLicenseByDomainRequest request)
        {
            return base.Channel.GenerateLicenseByDomainAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GenerateLicenseByDomainResponse> GenerateLicenseByDomainAsync(string username, string password, int licenseId, int productId, string domain)
        {
            Umbraco.Licensing.Webservices.GenerateLicenseByDomainRequest inValue = new Umbraco.Licensing.Webservices.GenerateLicenseByDomainRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.GenerateLicenseByDomainRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.licenseId = licenseId;
            inValue.Body.productId = productId;
            inValue.Body.domain = domain;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).GenerateLicenseByDomainAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.DownloadLicenseWithIdResponse> Umbraco.Licensing.Webservices.LicensingSoap.DownloadLicenseWithIdAsync(Umbraco.Licensing.Webservices.DownloadLicenseWithIdRequest request)
        {
            return base.Channel.DownloadLicenseWithIdAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.DownloadLicenseWithIdResponse> DownloadLicenseWithIdAsync(string username, string password, string licenseId, string productId)
        {
            Umbraco.Licensing.Webservices.DownloadLicenseWithIdRequest inValue = new Umbraco.Licensing.Webservices.DownloadLicenseWithIdRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.DownloadLicenseWithIdRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.licenseId = licenseId;
            inValue.Body.productId = productId;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).DownloadLicenseWithIdAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainResponse> Umbraco.Licensing.Webservices.LicensingSoap.GenerateProductLicenseByDomainAsync(Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainRequest request)
        {
            return base.Channel.GenerateProductLicenseByDomainAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainResponse> GenerateProductLicenseByDomainAsync(string username, string password, string licenseId, string productId, string domain)
        {
            Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainRequest inValue = new Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.GenerateProductLicenseByDomainRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.licenseId = licenseId;
            inValue.Body.productId = productId;
            inValue.Body.domain = domain;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).GenerateProductLicenseByDomainAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.ListLicensesResponse> Umbraco.Licensing.Webservices.LicensingSoap.ListLicensesAsync(Umbraco.Licensing.Webservices.ListLicensesRequest request)
        {
            return base.Channel.ListLicensesAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.ListLicensesResponse> ListLicensesAsync(string username, string password, string productId)
        {
            Umbraco.Licensing.Webservices.ListLicensesRequest inValue = new Umbraco.Licensing.Webservices.ListLicensesRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.ListLicensesRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.productId = productId;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).ListLicensesAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.ListProductLicensesResponse> Umbraco.Licensing.Webservices.LicensingSoap.ListProductLicensesAsync(Umbraco.Licensing.Webservices.ListProductLicensesRequest request)
        {
            return base.Channel.ListProductLicensesAsync(request);
        }

        public System.Threading.Tasks.Task<Umbraco.Licensing.Webservices.ListProductLicensesResponse> ListProductLicensesAsync(string username, string password, string productId)
        {
            Umbraco.Licensing.Webservices.ListProductLicensesRequest inValue = new Umbraco.Licensing.Webservices.ListProductLicensesRequest();
            inValue.Body = new Umbraco.Licensing.Webservices.ListProductLicensesRequestBody();
            inValue.Body.username = username;
            inValue.Body.password = password;
            inValue.Body.productId = productId;
            return ((Umbraco.Licensing.Webservices.LicensingSoap)(this)).ListProductLicensesAsync(inValue);
        }

        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }

        public virtual System.Threading.Tasks.Task CloseAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }

        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.LicensingSoap))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.LicensingSoap12))
            {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpsTransportBindingElement httpsBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpsBindingElement.AllowCookies = true;
                httpsBindingElement.MaxBufferSize = int.MaxValue;
                httpsBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpsBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.LicensingSoap))
            {
                return new System.ServiceModel.EndpointAddress("https://shop.vendor.example/webservices/licensing.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.LicensingSoap12))
            {
                return new System.ServiceModel.EndpointAddress("https://shop.vendor.example/webservices/licensing.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
    }
}
