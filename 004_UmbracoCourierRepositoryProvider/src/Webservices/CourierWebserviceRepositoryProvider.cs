/*
 * Stands in for another site's repository by turning each repository operation into a SOAP call on
 * that site's repository service through RepositoryServiceClient. LoadSettings reads the url and
 * credentials from the provider's XML node, and Endpoint is built from that url. Every remote
 * operation goes through Remote, which runs Connect once: a url check, a trial-licence host check,
 * a reachability test, then the service's own credential check, and it throws ProviderException if
 * any step fails. Items cross the wire as serialized bytes plus the text of their identifier, and
 * the item provider that owns them rebuilds them locally. OpenSession and CloseSession keep a flag
 * so that Dispose can close a session left open before it releases the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Licensing;
using Umbraco.Courier.Core.ProviderModel;
using CourierSettings = Umbraco.Courier.Core.Settings;

namespace Umbraco.Courier.RepositoryProviders.Webservices
{
    /// <summary>
    /// Another environment (site) reached through its repository service. Configured in
    /// courier.config: <c>url</c> (the other site's root) and either <c>user</c> (back-office user
    /// id) or <c>login</c> + <c>password</c> (+ <c>passwordEncoding</c>).
    /// </summary>
    public class CourierWebserviceRepositoryProvider : RepositoryProvider
    {
        public CourierWebserviceRepositoryProvider()
        {
            // The Id is a constant Guid, so every instance of this provider reports the same
            // identity.
            Id = new Guid("{9C4B2E71-3A5D-4F08-B6E2-7D1C0A9F5E34}");
            Name = "Courier web service";
            Description = "Another environment, reached through its Courier repository service";
        }

        /// <summary>
        /// Client creates _client on first use and Dispose releases it. _connected turns true only
        /// after the remote Connect succeeds. _sessionOpen records an OpenSession that has had no
        /// CloseSession after it.
        /// </summary>
        private RepositoryServiceClient _client;
        private bool _connected;
        private bool _sessionOpen;

        public string Url { get; set; }
        public RepositoryCredentials Credentials { get; set; } = new RepositoryCredentials();

        /// <summary>The other site's repository service.</summary>
        public string Endpoint
        {
            // Trailing slashes are trimmed before the service path is appended, so a url ending in
            // '/' and one without give the same endpoint. A null Url yields only the path, but
            // Connect rejects a null url before Endpoint is used.
            get { return (Url ?? "").TrimEnd('/') + CourierSettings.webservicesPath; }
        }

        /// <summary>
        /// Returns the trimmed text of a direct child element. A missing element gives null rather
        /// than an empty string, so unset settings stay null.
        /// </summary>
        private static string Child(XmlNode settingsXml, string name)
        {
            var node = settingsXml.SelectSingleNode(name);
            return node == null ? null : node.InnerText.Trim();
        }

        public override void LoadSettings(XmlNode settingsXml)
        {
            // The credentials object is replaced as a whole. An already built client keeps the
            // endpoint it was created with, so loading new settings after first use does not move
            // it.
            Url = Child(settingsXml, "url");
            Credentials = new RepositoryCredentials
            {
                User = Child(settingsXml, "user"),
                Login = Child(settingsXml, "login"),
                Password = Child(settingsXml, "password"),
                PasswordEncoding = Child(settingsXml, "passwordEncoding"),
                ApiKey = Child(settingsXml, "apikey")
            };
        }

        private RepositoryServiceClient Client
        {
            get
            {
                if (_client == null)
                {
                    // The timeout setting is multiplied into milliseconds, the unit of
                    // SoapHttpClientProtocol.Timeout, so 30 becomes 30000. A zero or negative
                    // setting leaves the library default in place.
                    _client = new RepositoryServiceClient(Endpoint);
                    if (CourierSettings.TimeOut > 0)
                        _client.Timeout = CourierSettings.TimeOut * 1000;
                }
                return _client;
            }
        }

        /// <summary>The service, connected (licence gate and credentials) before its first use.</summary>
        private RepositoryServiceClient Remote
        {
            get
            {
                // Connect is tried again on each access until it succeeds. A failed attempt leaves
                // _connected false and is raised as a ProviderException carrying its message.
                if (!_connected)
                {
                    string error;
                    if (!Connect(out error))
                        throw new ProviderException(error);
                }
                return Client;
            }
        }

        public override bool Connect(out string errorMsg)
        {
            Uri uri;
            // A relative or missing url fails here, before any licence or network check is made.
            if (!Uri.TryCreate(Url, UriKind.Absolute, out uri))
            {
                errorMsg = "The repository '" + Name + "' has no valid url: " + Url;
                return false;
            }
            // a trial licence reaches repositories on this machine only
            if (InfralutionLicensing.IsTrial() && !InfralutionLicensing.IsLocalIpAddress(uri.Host))
            {
                errorMsg = string.Format(InfralutionLicensing.LICENSE_REPOERROR, Name);
                return false;
            }
            // On failure IO.UrlConnectionTest fills errorMsg with its own message, and that
            // message is passed straight back.
            if (!IO.UrlConnectionTest(Endpoint, out errorMsg))
                return false;
            try
            {
                // The service answers true once its access check passes. A refused caller comes
                // back as a SOAP fault exception, and its message becomes errorMsg.
                _connected = Client.Connect(Credentials);
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
            errorMsg = string.Empty;
            // errorMsg is empty even if the service returned false, so in that case the caller
            // gets false with no message.
            return _connected;
        }

        private static string Key(ItemIdentifier itemId)
        {
            // An identifier travels as its string form and null stays null. The service rebuilds
            // the identifier with new ItemIdentifier(key).
            return itemId == null ? null : itemId.ToString();
        }

        private static byte[] ToBytes(Item item)
        {
            // The item is serialized with its runtime type, so the fields of a subclass are kept.
            using (var stream = Core.Serialization.Serializer.SerializeToStream(item, item.GetType()))
                return IO.ReadToEnd(stream);
        }

        private Item ReadItem(ItemIdentifier itemId, byte[] item)
        {
            // The identifier's ProviderId selects the item provider, which deserializes the bytes
            // within this provider's ExecutionContext.
            return ItemProviderCollection.Instance.GetProvider(itemId.ProviderId, ExecutionContext).Deserialize(itemId, new MemoryStream(item));
        }

        public override bool Exists(ItemIdentifier itemId)
        {
            return Remote.Exists(Credentials, Key(itemId));
        }

        public override Item Package(ItemIdentifier itemId)
        {
            var package = Remote.Package(Credentials, Key(itemId));
            // When the remote PackageAndHash found nothing, the service sends null, and null is
            // returned here rather than an empty item.
            return package == null ? null : ReadItem(itemId, package.Item);
        }

        public override ItemWithHash PackageAndHash(ItemIdentifier itemId)
        {
            var package = Remote.Package(Credentials, Key(itemId));
            return package == null ? null : new ItemWithHash { Item = ReadItem(itemId, package.Item), Hash = package.Hash };
        }

        public override string Hash(ItemIdentifier itemId)
        {
            // A null hash from the service becomes an empty string.
            return Remote.HashItem(Credentials, Key(itemId)) ?? "";
        }

        public override string Hash(Resource resourcePath)
        {
            // Only the resource's ExtractToPath is sent, and the service builds a Resource that
            // holds that path alone.
            return Remote.HashResource(Credentials, resourcePath.ExtractToPath) ?? "";
        }

        public override string SaveItem(Item item, string providerDirectory, string revisionAlias)
        {
            return Remote.SaveItem(Credentials, item.ItemId.ProviderId, Key(item.ItemId), ToBytes(item), providerDirectory, revisionAlias);
        }

        public override byte[] GetResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias)
        {
            return Remote.GetResourceContents(Credentials, Key(itemId), resource, revisionAlias);
        }

        public override bool HasResourceData(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias)
        {
            return Remote.HasResourceData(Credentials, Key(itemId), resource, revisionAlias);
        }

        public override string SaveResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias)
        {
            return Remote.SaveResourceContents(Credentials, Key(itemId), resource, revisionAlias);
        }

        public override SystemItem[] GetChildren(ItemIdentifier itemID)
        {
            // A null answer from the service becomes an empty array, so callers can enumerate the
            // result without a null check.
            return Remote.GetChildren(Credentials, Key(itemID)) ?? new SystemItem[0];
        }

        public override SystemItem[] GetRootItems(Guid providerID)
        {
            return Remote.GetRootItems(Credentials, providerID) ?? new SystemItem[0];
        }

        public override RepositoryActionResponse ExtractItem(Item item, bool overWrite)
        {
            // ToResponse throws ProviderException if the service reported an exception. Otherwise
            // the local item object is put back on the response, because the wire form carries
            // only its key. overWrite is not sent.
            var response = Remote.ExtractItem(Credentials, SessionKey, item.ItemId.ProviderId, Key(item.ItemId), ToBytes(item)).ToResponse();
            response.Item = item;
            return response;
        }

        public override RepositoryActionResponse PostProcess(Item item, bool overWrite)
        {
            // Handled the same way as ExtractItem: a remote error is thrown by ToResponse, and the
            // item is put back on the response.
            var response = Remote.PostProcess(Credentials, SessionKey, item.ItemId.ProviderId, Key(item.ItemId), ToBytes(item)).ToResponse();
            response.Item = item;
            return response;
        }

        public override bool TransferResource(ResourceTransfer resource)
        {
            // A single transfer is sent as a batch of one.
            return TransferResources(new[] { resource });
        }

        public override bool TransferResources(ResourceTransfer[] resources)
        {
            // Calls tied to a session pass SessionKey, so the service runs them in the context it
            // stores for that deployment session.
            return Remote.TransferResources(Credentials, SessionKey, resources);
        }

        public override void ExecuteEvent(string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            Remote.ExecuteEvent(Credentials, SessionKey, eventAlias, Key(itemId), parameters);
        }

        public override void ExecuteQueue(string queue)
        {
            Remote.ExecuteQueue(Credentials, SessionKey, queue);
        }

        public override bool HasOpenSession()
        {
            return Remote.HasOpenSession(Credentials, SessionKey);
        }

        public override List<ItemConflict> Compare(Item item)
        {
            // A null list becomes an empty one. Conflict values arrive as their text, so after the
            // round trip ClientValue and ServerValue hold strings rather than the original
            // objects.
            return (Remote.Compare(Credentials, item.ItemId.ProviderId, Key(item.ItemId), ToBytes(item)) ?? new Conflict[0])
                .Select(c => new ItemConflict
                {
                    ItemId = c.ItemKey == null ? null : new ItemIdentifier(c.ItemKey),
                    ConflictKey = c.ConflictKey,
                    ConflictDescription = c.ConflictDescription,
                    ConflictType = c.ConflictType,
                    ClientValue = c.ClientValue,
                    ServerValue = c.ServerValue
                }).ToList();
        }

        public override void OpenSession(string sessionKey)
        {
            Remote.OpenSession(Credentials, sessionKey);
            // The flag is set only after the remote call returns, so a failed open leaves nothing
            // for Dispose to close.
            _sessionOpen = true;
        }

        public override void CloseSession(string sessionKey)
        {
            // The flag is cleared before the remote call, so Dispose does not try again to close a
            // session whose close failed.
            _sessionOpen = false;
            Remote.CloseSession(Credentials, sessionKey);
        }

        public override void Commit(string sessionKey)
        {
            Remote.Commit(Credentials, sessionKey);
        }

        public override void Rollback(string sessionKey)
        {
            Remote.Rollback(Credentials, sessionKey);
        }

        public override Revision GetRevision(string alias)
        {
            // The service returns the revision as zip bytes, which are read back into a Revision
            // under the requested alias.
            return RevisionPackage.Read(alias, new MemoryStream(Remote.GetRevision(Credentials, alias)), ExecutionContext);
        }

        public override void CommitRevision(Revision revision)
        {
            // Commit events are raised only after the service has accepted the whole zip. One
            // event is raised per item file key, and one per resource and virtual resource key.
            Remote.CommitRevision(Credentials, revision.Name, RevisionPackage.ToZip(revision));
            foreach (var key in revision.RevisionCollection.Keys)
                OnRevisionItemCommitted(new RevisionFileEventArgs { Name = key });
            foreach (var key in revision.ResourceCollection.Keys.Concat(revision.VirtualResourceCollection.Keys))
                OnRevisionResourceCommitted(new RevisionFileEventArgs { Name = key });
        }

        public override string[] GetAvailableRevisions()
        {
            return Remote.GetAvailableRevisions(Credentials) ?? new string[0];
        }

        public override void Dispose()
        {
            try
            {
                // A session is closed only if one is marked open and a context exists. A failed
                // close is logged, not thrown, so the client below is still disposed.
                if (_sessionOpen && ExecutionContext != null)
                    CloseSession(SessionKey);
            }
            catch (Exception ex)
            {
                Core.Logging.CourierLogHelper.Error<CourierWebserviceRepositoryProvider>("Could not close the remote session", ex);
            }
            if (_client != null)
            {
                // The field is cleared so that a later use of Client builds a fresh client.
                _client.Dispose();
                _client = null;
            }
        }
    }
}
