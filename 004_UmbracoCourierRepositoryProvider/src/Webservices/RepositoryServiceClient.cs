/*
 * Acts as the SOAP client of the Repository web service, with one method per web method. Each
 * method passes its arguments in the same order and casts the first element of Invoke's result
 * array to its return type. The base SoapHttpClientProtocol builds each request from the
 * SoapDocumentMethod attribute: the action is the shared namespace plus the method name, request
 * and response elements use that namespace, and parameters are literal and wrapped. Methods that
 * return nothing call Invoke and ignore its result, so they report failure only through the
 * exception Invoke throws when the service faults.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.RepositoryProviders.Webservices
{
    /// <summary>
    /// SOAP client of another environment's repository service (<see cref="Repository"/>), one
    /// method per operation with the same arguments.
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    [WebServiceBinding(Name = "RepositorySoap", Namespace = RepositoryService.Namespace)]
    public class RepositoryServiceClient : SoapHttpClientProtocol
    {
        /// <summary>The endpoint is set per instance.</summary>
        public RepositoryServiceClient(string url)
        {
            // Url is the endpoint address inherited from SoapHttpClientProtocol. The provider
            // passes its Endpoint here and sets Timeout after construction.
            Url = url;
        }

        /// <summary>
        /// The name passed to Invoke must match this C# method name, because the base class uses it
        /// to find the method and its attribute. The action, Connect under the shared namespace,
        /// must match the service's web method of the same name.
        /// </summary>
        [SoapDocumentMethod(RepositoryService.Namespace + "Connect", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool Connect(RepositoryCredentials credentials)
        {
            // The unboxing cast needs a boolean in the response. The service's Connect either
            // returns true or faults, and a fault surfaces as an exception.
            return (bool)Invoke("Connect", new object[] { credentials })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "GetAvailableRevisions", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetAvailableRevisions(RepositoryCredentials credentials)
        {
            // A null array in the response comes back as null, and the provider maps it to an
            // empty array.
            return (string[])Invoke("GetAvailableRevisions", new object[] { credentials })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "GetRevision", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public byte[] GetRevision(RepositoryCredentials credentials, string alias)
        {
            // The bytes are the zip the service builds with RevisionPackage.ToZip, and the
            // provider reads them with RevisionPackage.Read.
            return (byte[])Invoke("GetRevision", new object[] { credentials, alias })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "CommitRevision", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CommitRevision(RepositoryCredentials credentials, string alias, byte[] zip)
        {
            // The whole revision zip is sent in one request. Nothing is returned, so success means
            // only that no exception was thrown.
            Invoke("CommitRevision", new object[] { credentials, alias, zip });
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "Exists", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool Exists(RepositoryCredentials credentials, string key)
        {
            // The key is the string form of an ItemIdentifier, which the service parses back into
            // an identifier.
            return (bool)Invoke("Exists", new object[] { credentials, key })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "HashItem", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string HashItem(RepositoryCredentials credentials, string key)
        {
            // The result may be null, and the provider turns null into an empty string.
            return (string)Invoke("HashItem", new object[] { credentials, key })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "HashResource", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string HashResource(RepositoryCredentials credentials, string extractToPath)
        {
            // Only the extract path is sent, not a whole Resource.
            return (string)Invoke("HashResource", new object[] { credentials, extractToPath })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "Package", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ItemPackage Package(RepositoryCredentials credentials, string key)
        {
            // The item bytes and their hash come back together, or null when the service found no
            // item.
            return (ItemPackage)Invoke("Package", new object[] { credentials, key })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "GetChildren", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SystemItem[] GetChildren(RepositoryCredentials credentials, string key)
        {
            return (SystemItem[])Invoke("GetChildren", new object[] { credentials, key })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "GetRootItems", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SystemItem[] GetRootItems(RepositoryCredentials credentials, Guid providerId)
        {
            // providerId is sent as a Guid, which XmlSerializer writes as text.
            return (SystemItem[])Invoke("GetRootItems", new object[] { credentials, providerId })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "GetResourceContents", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public byte[] GetResourceContents(RepositoryCredentials credentials, string key, Resource resource, string revisionAlias)
        {
            // The Resource is serialized as a whole object. The key may be null for a resource
            // that is not tied to an item.
            return (byte[])Invoke("GetResourceContents", new object[] { credentials, key, resource, revisionAlias })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "HasResourceData", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool HasResourceData(RepositoryCredentials credentials, string key, Resource resource, string revisionAlias)
        {
            // Carries the same arguments as GetResourceContents but returns only whether data
            // exists.
            return (bool)Invoke("HasResourceData", new object[] { credentials, key, resource, revisionAlias })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "SaveResourceContents", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SaveResourceContents(RepositoryCredentials credentials, string key, Resource resource, string revisionAlias)
        {
            // The returned string is whatever the service's SaveResourceContents produced.
            return (string)Invoke("SaveResourceContents", new object[] { credentials, key, resource, revisionAlias })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "SaveItem", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string SaveItem(RepositoryCredentials credentials, Guid providerId, string key, byte[] item, string providerDirectory, string revisionAlias)
        {
            // XmlSerializer encodes the item bytes as base64 in the SOAP body. providerId tells
            // the service which item provider should deserialize them.
            return (string)Invoke("SaveItem", new object[] { credentials, providerId, key, item, providerDirectory, revisionAlias })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "Compare", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Conflict[] Compare(RepositoryCredentials credentials, Guid providerId, string key, byte[] item)
        {
            // Returns Conflict wire objects, which the provider converts to ItemConflict with
            // their values as text.
            return (Conflict[])Invoke("Compare", new object[] { credentials, providerId, key, item })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "OpenSession", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void OpenSession(RepositoryCredentials credentials, string sessionKey)
        {
            // The session key selects the context the service stores for a deployment. The key
            // sent here should be the one later session calls use.
            Invoke("OpenSession", new object[] { credentials, sessionKey });
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "Commit", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Commit(RepositoryCredentials credentials, string sessionKey)
        {
            // Commits the session named by the key.
            Invoke("Commit", new object[] { credentials, sessionKey });
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "Rollback", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Rollback(RepositoryCredentials credentials, string sessionKey)
        {
            // Rolls back the session named by the key.
            Invoke("Rollback", new object[] { credentials, sessionKey });
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "HasOpenSession", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool HasOpenSession(RepositoryCredentials credentials, string sessionKey)
        {
            // The result is asked of the provider in the session's stored context on the service.
            return (bool)Invoke("HasOpenSession", new object[] { credentials, sessionKey })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "CloseSession", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CloseSession(RepositoryCredentials credentials, string sessionKey)
        {
            // On the service this ends and disposes the stored context even if the close fails, so
            // later calls with this key no longer reach it.
            Invoke("CloseSession", new object[] { credentials, sessionKey });
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "ExtractItem", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ActionResult ExtractItem(RepositoryCredentials credentials, string sessionKey, Guid providerId, string key, byte[] item)
        {
            // The service wraps extraction errors, so an ActionResult arrives even when extraction
            // threw. The provider's call to ToResponse checks ExceptionType and throws.
            return (ActionResult)Invoke("ExtractItem", new object[] { credentials, sessionKey, providerId, key, item })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "PostProcess", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ActionResult PostProcess(RepositoryCredentials credentials, string sessionKey, Guid providerId, string key, byte[] item)
        {
            // Handled like ExtractItem: errors come back inside the ActionResult rather than as a
            // fault.
            return (ActionResult)Invoke("PostProcess", new object[] { credentials, sessionKey, providerId, key, item })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "TransferResources", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool TransferResources(RepositoryCredentials credentials, string sessionKey, ResourceTransfer[] resources)
        {
            // The whole batch goes in one request, and the boolean is the service provider's
            // result for that batch.
            return (bool)Invoke("TransferResources", new object[] { credentials, sessionKey, resources })[0];
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "ExecuteEvent", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void ExecuteEvent(RepositoryCredentials credentials, string sessionKey, string eventAlias, string key, SerializableDictionary<string, string> parameters)
        {
            // The parameters cross as a SerializableDictionary of string pairs. The key may be
            // null for events that are not tied to an item.
            Invoke("ExecuteEvent", new object[] { credentials, sessionKey, eventAlias, key, parameters });
        }

        [SoapDocumentMethod(RepositoryService.Namespace + "ExecuteQueue", RequestNamespace = RepositoryService.Namespace, ResponseNamespace = RepositoryService.Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void ExecuteQueue(RepositoryCredentials credentials, string sessionKey, string queue)
        {
            // The queue is named by a plain string, and it runs within the session named by the
            // key.
            Invoke("ExecuteQueue", new object[] { credentials, sessionKey, queue });
        }
    }
}
