using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core.Providers.DatasourceTypes
{
    public class UmbracoSite : FormDataSourceType
    {
        public UmbracoSite()
        {
            this.Id = new Guid("CD13016A-6BD9-4184-8CCF-C47C139E402A");
            this.Name = "Umbraco site";
            this.Description = "Connects to an umbraco website and uses a specific node and document type as storage";
        }

        [Setting("Url", description = "Website URL", control = "Umbraco.Forms.Core.FieldSetting.TextField")]
        public string ServiceUrl { get; set; }

        [Setting("User name", description = "The umbraco user with webservice access", control = "Umbraco.Forms.Core.FieldSetting.TextField")]
        public string UserName { get; set; }

        [Setting("Password", description = "The password to the umbraco user", control = "Umbraco.Forms.Core.FieldSetting.Password")]
        public string Password { get; set; }

        [Setting("Root Node ID", description = "The ID of the node used as storage", control = "Umbraco.Forms.Core.FieldSetting.TextField")]
        public string RootNode { get; set; }

        [Setting("Document Type", description = "The ID of the document type", control = "Umbraco.Forms.Core.FieldSetting.TextField")]
        public string DocumentType { get; set; }

        // Record was written Data.Storage.Record, which binds Umbraco.Forms.Core.Data.Storage here
        public override System.Collections.Generic.List<Record> GetRecords(Form form, int page, int maxItems, object sortByField, Umbraco.Forms.Data.Storage.Sorting Order)
        {
            return null;
        }

        public override Dictionary<object, FormDataSourceField> GetAvailableFields()
        {
            Dictionary<object, FormDataSourceField> fields = new Dictionary<object, FormDataSourceField>();

            int rootNodeId = int.Parse(this.RootNode);

            documentService service = new documentService(this.ServiceUrl);

            documentCarrier[] documents = service.readList(rootNodeId, this.UserName, this.Password);

            foreach (documentCarrier doc in documents)
            {
                if (doc.DocumentTypeID == int.Parse(this.DocumentType))
                {
                    FormDataSourceField name = FormDataSourceField.Create();
                    name.Key = "_defaultName";
                    name.Type = typeof(string);
                    fields.Add(name.Key, name);

                    foreach (documentProperty prop in doc.DocumentProperties)
                    {
                        FormDataSourceField field = FormDataSourceField.Create();
                        field.Key = prop.Key;
                        field.Type = typeof(string);
                        fields.Add(field.Key, field);
                    }
                    break;
                }
            }
            return fields;
        }

        public override System.Collections.Generic.List<System.Exception> ValidateSettings()
        {
            List<Exception> exceptions = new List<Exception>();
            if (String.IsNullOrEmpty(this.ServiceUrl))
                exceptions.Add(new Exception("'Url' setting has not been set"));
            if (String.IsNullOrEmpty(this.UserName))
                exceptions.Add(new Exception("'User name' setting has not been set"));
            if (String.IsNullOrEmpty(this.Password))
                exceptions.Add(new Exception("'Password' setting has not been set"));
            if (String.IsNullOrEmpty(this.RootNode))
                exceptions.Add(new Exception("'Root Node ID' setting has not been set"));
            if (String.IsNullOrEmpty(this.DocumentType))
                exceptions.Add(new Exception("'Document Type' setting has not been set"));

            if (!exceptions.Any())
            {
                try
                {
                    int rootNodeId = int.Parse(this.RootNode);

                    documentService service = new documentService(this.ServiceUrl);
                    bool enabled = service.WebservicesEnabled();
                    bool hasAccess = service.UserAuthenticates(this.UserName, this.Password);
                    documentCarrier[] documents = service.readList(rootNodeId, this.UserName, this.Password);
                    string availableDocTypes = "";
                    bool hasRightDocType=false;
                    foreach (documentCarrier doc in documents)
                    {
                        if (doc.DocumentTypeID == int.Parse(this.DocumentType))
                            hasRightDocType = true;
                        else
                            availableDocTypes += doc.DocumentTypeID.ToString() + " ";
                    }

                    if (!enabled)
                        exceptions.Add(new Exception("Webservices are not enabled on " + this.ServiceUrl));

                    if (!hasAccess)
                        exceptions.Add(new Exception("The user '" + this.UserName + "' cannot access " + this.ServiceUrl + " with the given password"));

                    if (documents.Count() == 0 || !hasRightDocType)
                        exceptions.Add(new Exception(availableDocTypes + " "+documents.Count().ToString()+" The storage root node, needs to contain atleast one record of the type you want to save the record as, you can delete the record after this datasource has been setup"));
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            return exceptions;
        }

        [XmlInclude(typeof(documentProperty[]))]
        [DebuggerStepThrough]
        [WebServiceBinding(Name = "documentServiceSoap", Namespace = "http://umbraco.org/webservices/")]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DesignerCategory("code")]
        public class documentService : SoapHttpClientProtocol
        {
            private SendOrPostCallback createOperationCompleted;
            private SendOrPostCallback readOperationCompleted;
            private SendOrPostCallback readListOperationCompleted;
            private SendOrPostCallback updateOperationCompleted;
            private SendOrPostCallback deleteOperationCompleted;
            private SendOrPostCallback WebservicesEnabledOperationCompleted;
            private SendOrPostCallback UserAuthenticatesOperationCompleted;
            private SendOrPostCallback UserHasAccessOperationCompleted;

            public documentService(string url)
            {
                this.Url = url + "/umbraco/webservices/api/documentservice.asmx";
            }

            public event createCompletedEventHandler createCompleted;
            public event readCompletedEventHandler readCompleted;
            public event readListCompletedEventHandler readListCompleted;
            public event updateCompletedEventHandler updateCompleted;
            public event deleteCompletedEventHandler deleteCompleted;
            public event WebservicesEnabledCompletedEventHandler WebservicesEnabledCompleted;
            public event UserAuthenticatesCompletedEventHandler UserAuthenticatesCompleted;
            public event UserHasAccessCompletedEventHandler UserHasAccessCompleted;

            [SoapDocumentMethod("http://umbraco.org/webservices/create", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public int create(documentCarrier carrier, string username, string password)
            {
                object[] results = this.Invoke("create", new object[] { carrier, username, password });
                return (int)results[0];
            }

            public IAsyncResult Begincreate(documentCarrier carrier, string username, string password, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("create", new object[] { carrier, username, password }, callback, asyncState);
            }

            public int Endcreate(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (int)results[0];
            }

            public void createAsync(documentCarrier carrier, string username, string password)
            {
                this.createAsync(carrier, username, password, null);
            }

            public void createAsync(documentCarrier carrier, string username, string password, object userState)
            {
                if (this.createOperationCompleted == null)
                    this.createOperationCompleted = new SendOrPostCallback(this.OncreateOperationCompleted);
                this.InvokeAsync("create", new object[] { carrier, username, password }, this.createOperationCompleted, userState);
            }

            private void OncreateOperationCompleted(object arg)
            {
                if (this.createCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.createCompleted(this, new createCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/read", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public documentCarrier read(int id, string username, string password)
            {
                object[] results = this.Invoke("read", new object[] { id, username, password });
                return (documentCarrier)results[0];
            }

            public IAsyncResult Beginread(int id, string username, string password, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("read", new object[] { id, username, password }, callback, asyncState);
            }

            public documentCarrier Endread(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (documentCarrier)results[0];
            }

            public void readAsync(int id, string username, string password)
            {
                this.readAsync(id, username, password, null);
            }

            public void readAsync(int id, string username, string password, object userState)
            {
                if (this.readOperationCompleted == null)
                    this.readOperationCompleted = new SendOrPostCallback(this.OnreadOperationCompleted);
                this.InvokeAsync("read", new object[] { id, username, password }, this.readOperationCompleted, userState);
            }

            private void OnreadOperationCompleted(object arg)
            {
                if (this.readCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.readCompleted(this, new readCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/readList", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public documentCarrier[] readList(int parentid, string username, string password)
            {
                object[] results = this.Invoke("readList", new object[] { parentid, username, password });
                return (documentCarrier[])results[0];
            }

            public IAsyncResult BeginreadList(int parentid, string username, string password, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("readList", new object[] { parentid, username, password }, callback, asyncState);
            }

            public documentCarrier[] EndreadList(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (documentCarrier[])results[0];
            }

            public void readListAsync(int parentid, string username, string password)
            {
                this.readListAsync(parentid, username, password, null);
            }

            public void readListAsync(int parentid, string username, string password, object userState)
            {
                if (this.readListOperationCompleted == null)
                    this.readListOperationCompleted = new SendOrPostCallback(this.OnreadListOperationCompleted);
                this.InvokeAsync("readList", new object[] { parentid, username, password }, this.readListOperationCompleted, userState);
            }

            private void OnreadListOperationCompleted(object arg)
            {
                if (this.readListCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.readListCompleted(this, new readListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/update", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void update(documentCarrier carrier, string username, string password)
            {
                this.Invoke("update", new object[] { carrier, username, password });
            }

            public IAsyncResult Beginupdate(documentCarrier carrier, string username, string password, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("update", new object[] { carrier, username, password }, callback, asyncState);
            }

            public void Endupdate(IAsyncResult asyncResult)
            {
                this.EndInvoke(asyncResult);
            }

            public void updateAsync(documentCarrier carrier, string username, string password)
            {
                this.updateAsync(carrier, username, password, null);
            }

            public void updateAsync(documentCarrier carrier, string username, string password, object userState)
            {
                if (this.updateOperationCompleted == null)
                    this.updateOperationCompleted = new SendOrPostCallback(this.OnupdateOperationCompleted);
                this.InvokeAsync("update", new object[] { carrier, username, password }, this.updateOperationCompleted, userState);
            }

            private void OnupdateOperationCompleted(object arg)
            {
                if (this.updateCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.updateCompleted(this, new AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/delete", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public void delete(int id, string username, string password)
            {
                this.Invoke("delete", new object[] { id, username, password });
            }

            public IAsyncResult Begindelete(int id, string username, string password, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("delete", new object[] { id, username, password }, callback, asyncState);
            }

            public void Enddelete(IAsyncResult asyncResult)
            {
                this.EndInvoke(asyncResult);
            }

            public void deleteAsync(int id, string username, string password)
            {
                this.deleteAsync(id, username, password, null);
            }

            public void deleteAsync(int id, string username, string password, object userState)
            {
                if (this.deleteOperationCompleted == null)
                    this.deleteOperationCompleted = new SendOrPostCallback(this.OndeleteOperationCompleted);
                this.InvokeAsync("delete", new object[] { id, username, password }, this.deleteOperationCompleted, userState);
            }

            private void OndeleteOperationCompleted(object arg)
            {
                if (this.deleteCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.deleteCompleted(this, new AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/WebservicesEnabled", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public bool WebservicesEnabled()
            {
                object[] results = this.Invoke("WebservicesEnabled", new object[0]);
                return (bool)results[0];
            }

            public IAsyncResult BeginWebservicesEnabled(AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("WebservicesEnabled", new object[0], callback, asyncState);
            }

            public bool EndWebservicesEnabled(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (bool)results[0];
            }

            public void WebservicesEnabledAsync()
            {
                this.WebservicesEnabledAsync(null);
            }

            public void WebservicesEnabledAsync(object userState)
            {
                if (this.WebservicesEnabledOperationCompleted == null)
                    this.WebservicesEnabledOperationCompleted = new SendOrPostCallback(this.OnWebservicesEnabledOperationCompleted);
                this.InvokeAsync("WebservicesEnabled", new object[0], this.WebservicesEnabledOperationCompleted, userState);
            }

            private void OnWebservicesEnabledOperationCompleted(object arg)
            {
                if (this.WebservicesEnabledCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.WebservicesEnabledCompleted(this, new WebservicesEnabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/UserAuthenticates", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public bool UserAuthenticates(string username, string password)
            {
                object[] results = this.Invoke("UserAuthenticates", new object[] { username, password });
                return (bool)results[0];
            }

            public IAsyncResult BeginUserAuthenticates(string username, string password, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("UserAuthenticates", new object[] { username, password }, callback, asyncState);
            }

            public bool EndUserAuthenticates(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (bool)results[0];
            }

            public void UserAuthenticatesAsync(string username, string password)
            {
                this.UserAuthenticatesAsync(username, password, null);
            }

            public void UserAuthenticatesAsync(string username, string password, object userState)
            {
                if (this.UserAuthenticatesOperationCompleted == null)
                    this.UserAuthenticatesOperationCompleted = new SendOrPostCallback(this.OnUserAuthenticatesOperationCompleted);
                this.InvokeAsync("UserAuthenticates", new object[] { username, password }, this.UserAuthenticatesOperationCompleted, userState);
            }

            private void OnUserAuthenticatesOperationCompleted(object arg)
            {
                if (this.UserAuthenticatesCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.UserAuthenticatesCompleted(this, new UserAuthenticatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            [SoapDocumentMethod("http://umbraco.org/webservices/UserHasAccess", RequestNamespace = "http://umbraco.org/webservices/", ResponseNamespace = "http://umbraco.org/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            public bool UserHasAccess(string username)
            {
                object[] results = this.Invoke("UserHasAccess", new object[] { username });
                return (bool)results[0];
            }

            public IAsyncResult BeginUserHasAccess(string username, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("UserHasAccess", new object[] { username }, callback, asyncState);
            }

            public bool EndUserHasAccess(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (bool)results[0];
            }

            public void UserHasAccessAsync(string username)
            {
                this.UserHasAccessAsync(username, null);
            }

            public void UserHasAccessAsync(string username, object userState)
            {
                if (this.UserHasAccessOperationCompleted == null)
                    this.UserHasAccessOperationCompleted = new SendOrPostCallback(this.OnUserHasAccessOperationCompleted);
                this.InvokeAsync("UserHasAccess", new object[] { username }, this.UserHasAccessOperationCompleted, userState);
            }

            private void OnUserHasAccessOperationCompleted(object arg)
            {
                if (this.UserHasAccessCompleted != null)
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.UserHasAccessCompleted(this, new UserHasAccessCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            public new void CancelAsync(object userState)
            {
                base.CancelAsync(userState);
            }
        }

        [Serializable]
        [DesignerCategory("code")]
        [DebuggerStepThrough]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [XmlType(Namespace = "http://umbraco.org/webservices/")]
        public class documentCarrier
        {
            public int Id { get; set; }

            public string Name { get; set; }

            public documentProperty[] DocumentProperties { get; set; }

            public int DocumentTypeID { get; set; }

            public int ParentID { get; set; }

            public bool HasChildren { get; set; }

            public EPublishAction PublishAction { get; set; }

            public bool Published { get; set; }

            public DateTime ReleaseDate { get; set; }

            public DateTime ExpireDate { get; set; }
        }

        [Serializable]
        [DesignerCategory("code")]
        [XmlType(Namespace = "http://umbraco.org/webservices/")]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DebuggerStepThrough]
        public class documentProperty
        {
            public object PropertyValue { get; set; }

            public string Key { get; set; }
        }

        [DesignerCategory("code")]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DebuggerStepThrough]
        public class createCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal createCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
                : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public int Result
            {
                get
                {
                    this.RaiseExceptionIfNecessary();
                    return (int)this.results[0];
                }
            }
        }

        [DebuggerStepThrough]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DesignerCategory("code")]
        public class readCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal readCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
                : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public documentCarrier Result
            {
                get
                {
                    this.RaiseExceptionIfNecessary();
                    return (documentCarrier)this.results[0];
                }
            }
        }

        [DebuggerStepThrough]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DesignerCategory("code")]
        public class readListCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal readListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
                : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public documentCarrier[] Result
            {
                get
                {
                    this.RaiseExceptionIfNecessary();
                    return (documentCarrier[])this.results[0];
                }
            }
        }

        [DebuggerStepThrough]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DesignerCategory("code")]
        public class WebservicesEnabledCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal WebservicesEnabledCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
                : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public bool Result
            {
                get
                {
                    this.RaiseExceptionIfNecessary();
                    return (bool)this.results[0];
                }
            }
        }

        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DebuggerStepThrough]
        [DesignerCategory("code")]
        public class UserAuthenticatesCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal UserAuthenticatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
                : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public bool Result
            {
                get
                {
                    this.RaiseExceptionIfNecessary();
                    return (bool)this.results[0];
                }
            }
        }

        [DesignerCategory("code")]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        [DebuggerStepThrough]
        public class UserHasAccessCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal UserHasAccessCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
                : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public bool Result
            {
                get
                {
                    this.RaiseExceptionIfNecessary();
                    return (bool)this.results[0];
                }
            }
        }

        [Serializable]
        [XmlType(Namespace = "http://umbraco.org/webservices/")]
        [GeneratedCode("wsdl", "2.0.50727.42")]
        public enum EPublishAction
        {
            Ignore = 0,
            Publish = 1,
            Unpublish = 2,
        }

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void UserAuthenticatesCompletedEventHandler(object sender, UserAuthenticatesCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void UserHasAccessCompletedEventHandler(object sender, UserHasAccessCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void WebservicesEnabledCompletedEventHandler(object sender, WebservicesEnabledCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void createCompletedEventHandler(object sender, createCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void deleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void readCompletedEventHandler(object sender, readCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void readListCompletedEventHandler(object sender, readListCompletedEventArgs e);

        [GeneratedCode("wsdl", "2.0.50727.42")]
        public delegate void updateCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    }
}
