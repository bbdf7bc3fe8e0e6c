namespace Umbraco.Licensing.Webservices {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="License", Namespace="http://umbraco.org/")]
    public partial class License {
        
        private int IdField;
        
        private int OwnerField;
        
        private bool ConfiguredField;
        
        private bool LockedField;
        
        private int OrderIdField;
        
        private int NodeIdField;
        
        private int ProductIdField;
        
        private string ConfigXMLField;
        
        private System.DateTime TimestampField;
        
        private string StatusField;
        
        private string BindingField;
        
        private bool MigratedField;
        
        private string OwnerGuidField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Owner {
            get {
                return this.OwnerField;
            }
            set {
                this.OwnerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public bool Configured {
            get {
                return this.ConfiguredField;
            }
            set {
                this.ConfiguredField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public bool Locked {
            get {
                return this.LockedField;
            }
            set {
                this.LockedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public int OrderId {
            get {
                return this.OrderIdField;
            }
            set {
                this.OrderIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public int NodeId {
            get {
                return this.NodeIdField;
            }
            set {
                this.NodeIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string ConfigXML {
            get {
                return this.ConfigXMLField;
            }
            set {
                this.ConfigXMLField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public System.DateTime Timestamp {
            get {
                return this.TimestampField;
            }
            set {
                this.TimestampField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string Binding {
            get {
                return this.BindingField;
            }
            set {
                this.BindingField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=11)]
        public bool Migrated {
            get {
                return this.MigratedField;
            }
            set {
                this.MigratedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=12)]
        public string OwnerGuid {
            get {
                return this.OwnerGuidField;
            }
            set {
                this.OwnerGuidField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductLicense", Namespace="http://umbraco.org/")]
    public partial class ProductLicense {
        
        private int IdField;
        
        private int OwnerField;
        
        private string OrderIDField;
        
        private string LicenseTypeField;
        
        private bool ConfiguredField;
        
        private bool LockedField;
        
        private string ConfigurationField;
        
        private string BindingField;
        
        private System.DateTime TimeStampField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Owner {
            get {
                return this.OwnerField;
            }
            set {
                this.OwnerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string OrderID {
            get {
                return this.OrderIDField;
            }
            set {
                this.OrderIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string LicenseType {
            get {
                return this.LicenseTypeField;
            }
            set {
                this.LicenseTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public bool Configured {
            get {
                return this.ConfiguredField;
            }
            set {
                this.ConfiguredField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public bool Locked {
            get {
                return this.LockedField;
            }
            set {
                this.LockedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string Configuration {
            get {
                return this.ConfigurationField;
            }
            set {
                this.ConfigurationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string Binding {
            get {
                return this.BindingField;
            }
            set {
                this.BindingField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public System.DateTime TimeStamp {
            get {
                return this.TimeStampField;
            }
            set {
                this.TimeStampField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://umbraco.org/")]
    public partial class GetLicenseRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string username;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int licenseId;
        
        public GetLicenseRequestBody() {
        }
        
        public GetLicenseRequestBody(string username, string password, int licenseId) {
            this.username = username;
            this.password = password;
            this.licenseId = licenseId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://umbraco.org/")]
    public partial class GetLicenseResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Umbraco.Licensing.Webservices.License GetLicenseResult;
        
        public GetLicenseResponseBody() {
        }
        
        public GetLicenseResponseBody(Umbraco.Licensing.Webservices.License GetLicenseResult) {
            this.GetLicenseResult = GetLicenseResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://umbraco.org/")]
    public partial class GetProductLicenseRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string username;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string licenseId;
        
        public GetProductLicenseRequestBody() {
        }
        
        public GetProductLicenseRequestBody(string username, string password, string licenseId) {
            this.username = username;
            this.password = password;
            this.licenseId = licenseId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://umbraco.org/")]
    public partial class GetProductLicenseResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Umbraco.Licensing.Webservices.ProductLicense GetProductLicenseResult;
        
        public GetProductLicenseResponseBody() {
        }
        
        public GetProductLicenseResponseBody(Umbraco.Licensing.Webservices.ProductLicense GetProductLicenseResult) {
            this.GetProductLicenseResult = GetProductLicenseResult;
        }
    }
}
