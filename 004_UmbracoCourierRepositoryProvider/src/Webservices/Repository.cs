/*
 * Serves a remote CourierWebserviceRepositoryProvider: each web method checks the caller with
 * CheckAccess, then forwards the call to this site's default repository provider. Calls made
 * outside a deployment session go through Local, which creates a fresh ExecutionContext and
 * disposes it when the call returns. Calls made in a session go through Session, which uses the
 * context ContextManager keeps under the session key, and only CloseSession ends and disposes that
 * context. Items arrive as bytes with a provider id and a key, and the matching item provider
 * deserializes them. ExtractItem and PostProcess turn exceptions into an ActionResult instead of
 * faulting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Web.Security;
using CourierSettings = Umbraco.Courier.Core.Settings;

namespace Umbraco.Courier.RepositoryProviders.Webservices
{
    /// <summary>
    /// The repository service of this site (<c>~/umbraco/plugins/courier/webservices/repository.asmx</c>):
    /// another environment's <see cref="CourierWebserviceRepositoryProvider"/> packages from,
    /// extracts into and transfers revisions with this site through it. Every operation checks the
    /// caller against the security settings of courier.config first.
    /// </summary>
    [WebService(Namespace = RepositoryService.Namespace)]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Repository : WebserviceBase
    {
        /// <summary>A short-lived context for calls outside a deployment session.</summary>
        internal static Func<ExecutionContext> NewContext = () => new ExecutionContext();

        /// <summary>The context of a client's deployment session (its id is the session key, so queued events match).</summary>
        internal static Func<string, ExecutionContext> SessionContext = key => ContextManager.Instance.Get(key);

        /// <summary>The address of the caller of the current request.</summary>
        internal static Func<string> CallerAddress = () => HttpContext.Current == null ? null : HttpContext.Current.Request.UserHostAddress;

        /// <summary>
        /// The checks run in order: the caller's address against the allowed and denied IP lists,
        /// then that credentials are present, then one of three schemes. With AuthMethod 'apikey',
        /// in any letter case, only a matching non-empty configured key passes. Otherwise a Login
        /// is checked against the user lists and validated as back-office credentials, and without
        /// a Login a non-empty User is enough. Each refusal throws UnauthorizedClientException,
        /// which reaches the client as a SOAP fault.
        /// </summary>
        internal static void CheckAccess(RepositoryCredentials credentials)
        {
            // The HttpContext is captured before the checks so that the login validation can wrap
            // it. Outside a request it is null, and WebSecurity then receives a null context.
            var http = HttpContext.Current;
            var ip = CallerAddress();
            // When there is no current request the address is null, and it passes only if '*' is
            // allowed and '*' is not denied.
            if (!Admits(CourierSettings.AllowedIPs, CourierSettings.DeniedIPs, ip))
                throw new UnauthorizedClientException("The address " + ip + " may not use this repository");

            if (credentials == null)
                throw new UnauthorizedClientException("No credentials were given");

            if (string.Equals(CourierSettings.AuthMethod, "apikey", StringComparison.OrdinalIgnoreCase))
            {
                // An empty configured key refuses every caller, rather than matching a caller
                // whose ApiKey is also empty.
                if (string.IsNullOrEmpty(CourierSettings.AuthApiKey) || credentials.ApiKey != CourierSettings.AuthApiKey)
                    throw new UnauthorizedClientException("The api key is not valid");
                return;
            }

            if (!string.IsNullOrEmpty(credentials.Login))
            {
                // The allowed and denied user lists apply only to the login scheme. The api key
                // and user id schemes never consult them.
                if (!Admits(CourierSettings.AllowedUsers, CourierSettings.DeniedUsers, credentials.Login))
                    throw new UnauthorizedClientException("The user " + credentials.Login + " may not use this repository");
                var context = http == null ? null : new HttpContextWrapper(http);
                if (!new WebSecurity(context, global::Umbraco.Core.ApplicationContext.Current).ValidateBackOfficeCredentials(credentials.Login, credentials.Password))
                    throw new UnauthorizedClientException("The login or password is not valid");
                return;
            }

            // a back-office user id alone: trusted because the address filter admitted the caller
            if (string.IsNullOrEmpty(credentials.User))
                throw new UnauthorizedClientException("No credentials were given");
        }

        /// <summary>A deny entry (or "*") wins; otherwise the value or "*" must be allowed.</summary>
        private static bool Admits(List<string> allowed, List<string> denied, string value)
        {
            // Example: with denied ['editor'] and allowed ['*'], 'admin' is admitted and 'editor'
            // is refused. With both lists empty, nothing is admitted.
            if (denied.Contains("*") || (value != null && denied.Contains(value)))
                return false;
            return allowed.Contains("*") || (value != null && allowed.Contains(value));
        }

        private static T Local<T>(RepositoryCredentials credentials, Func<RepositoryProvider, T> call)
        {
            CheckAccess(credentials);
            // The context is disposed as soon as the call returns, so anything the result needs
            // must be built inside the call. Package and GetRevision serialize there for this
            // reason.
            using (var ctx = NewContext())
                return call(RepositoryProviderCollection.Instance.GetDefault(ctx));
        }

        private static T Session<T>(RepositoryCredentials credentials, string sessionKey, Func<RepositoryProvider, T> call)
        {
            CheckAccess(credentials);
            // The session context is not disposed here. It stays in ContextManager until
            // CloseSession ends it.
            return call(RepositoryProviderCollection.Instance.GetDefault(SessionContext(sessionKey)));
        }

        private static Item ReadItem(RepositoryProvider local, Guid providerId, string key, byte[] item)
        {
            // The key is rebuilt into an ItemIdentifier, and the item provider for providerId
            // deserializes the bytes within the local provider's context.
            return ItemProviderCollection.Instance.GetProvider(providerId, local.ExecutionContext).Deserialize(new ItemIdentifier(key), new MemoryStream(item));
        }

        private static byte[] ToBytes(Item item)
        {
            using (var stream = Core.Serialization.Serializer.SerializeToStream(item, item.GetType()))
            using (var bytes = new MemoryStream())
            {
                // The serialized stream is copied into a byte array so that it can be returned in
                // the SOAP response.
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private static ActionResult Run(Func<RepositoryActionResponse> action)
        {
            try
            {
                // The response is converted to its wire form; ItemKey is the item identifier as
                // text.
                return ActionResult.From(action());
            }
            catch (Exception ex)
            {
                CourierLogHelper.Error<Repository>("Repository service call failed", ex);
                var response = new RepositoryActionResponse();
                // The inner exception is reported when there is one, so a wrapper does not hide
                // the cause. Its type and message go back as ExceptionType and ExceptionMessage,
                // and the client's ToResponse throws them as a ProviderException.
                response.LoadException(ex.InnerException ?? ex);
                return ActionResult.From(response);
            }
        }

        [WebMethod]
        public bool Connect(RepositoryCredentials credentials)
        {
            // Connect does nothing beyond the access check. Passing that check is what the client
            // records as being connected.
            CheckAccess(credentials);
            return true;
        }

        [WebMethod]
        public string[] GetAvailableRevisions(RepositoryCredentials credentials)
        {
            return Local(credentials, p => p.GetAvailableRevisions());
        }

        [WebMethod]
        public byte[] GetRevision(RepositoryCredentials credentials, string alias)
        {
            // The revision is zipped inside the call, while its context is still alive.
            return Local(credentials, p => RevisionPackage.ToZip(p.GetRevision(alias)));
        }

        [WebMethod]
        public void CommitRevision(RepositoryCredentials credentials, string alias, byte[] zip)
        {
            // The lambda returns true only because Local needs a result type. The same pattern
            // appears in the void session methods.
            Local(credentials, p =>
            {
                p.CommitRevision(RevisionPackage.Read(alias, new MemoryStream(zip), p.ExecutionContext));
                return true;
            });
        }

        [WebMethod]
        public bool Exists(RepositoryCredentials credentials, string key)
        {
            return Local(credentials, p => p.Exists(new ItemIdentifier(key)));
        }

        [WebMethod]
        public string HashItem(RepositoryCredentials credentials, string key)
        {
            return Local(credentials, p => p.Hash(new ItemIdentifier(key)));
        }

        [WebMethod]
        public string HashResource(RepositoryCredentials credentials, string extractToPath)
        {
            return Local(credentials, p => p.Hash(new Resource { ExtractToPath = extractToPath }));
        }

        [WebMethod]
        public ItemPackage Package(RepositoryCredentials credentials, string key)
        {
            return Local(credentials, p =>
            {
                var item = p.PackageAndHash(new ItemIdentifier(key));
                // A missing item returns null, and the client maps that back to null.
                return item == null ? null : new ItemPackage { Item = ToBytes(item.Item), Hash = item.Hash };
            });
        }

        [WebMethod]
        public SystemItem[] GetChildren(RepositoryCredentials credentials, string key)
        {
            return Local(credentials, p => p.GetChildren(new ItemIdentifier(key)));
        }

        [WebMethod]
        public SystemItem[] GetRootItems(RepositoryCredentials credentials, Guid providerId)
        {
            return Local(credentials, p => p.GetRootItems(providerId));
        }

        [WebMethod]
        public byte[] GetResourceContents(RepositoryCredentials credentials, string key, Resource resource, string revisionAlias)
        {
            // The item type is not sent over the wire, so null is passed to the local provider. A
            // null key stays a null identifier.
            return Local(credentials, p => p.GetResourceContents(key == null ? null : new ItemIdentifier(key), null, resource, revisionAlias));
        }

        [WebMethod]
        public bool HasResourceData(RepositoryCredentials credentials, string key, Resource resource, string revisionAlias)
        {
            return Local(credentials, p => p.HasResourceData(key == null ? null : new ItemIdentifier(key), null, resource, revisionAlias));
        }

        [WebMethod]
        public string SaveResourceContents(RepositoryCredentials credentials, string key, Resource resource, string revisionAlias)
        {
            return Local(credentials, p => p.SaveResourceContents(key == null ? null : new ItemIdentifier(key), null, resource, revisionAlias));
        }

        [WebMethod]
        public string SaveItem(RepositoryCredentials credentials, Guid providerId, string key, byte[] item, string providerDirectory, string revisionAlias)
        {
            return Local(credentials, p => p.SaveItem(ReadItem(p, providerId, key, item), providerDirectory, revisionAlias));
        }

        [WebMethod]
        public Conflict[] Compare(RepositoryCredentials credentials, Guid providerId, string key, byte[] item)
        {
            // Conflict values are reduced to their ToString text, because the wire form carries
            // strings.
            return Local(credentials, p => p.Compare(ReadItem(p, providerId, key, item)).Select(c => new Conflict
            {
                ItemKey = c.ItemId == null ? null : c.ItemId.ToString(),
                ConflictKey = c.ConflictKey,
                ConflictDescription = c.ConflictDescription,
                ConflictType = c.ConflictType,
                ClientValue = c.ClientValue == null ? null : c.ClientValue.ToString(),
                ServerValue = c.ServerValue == null ? null : c.ServerValue.ToString()
            }).ToArray());
        }

        [WebMethod]
        public void OpenSession(RepositoryCredentials credentials, string sessionKey)
        {
            // The provider is taken from the context stored under sessionKey, so later session
            // calls with the same key see this session.
            Session(credentials, sessionKey, p => { p.OpenSession(sessionKey); return true; });
        }

        [WebMethod]
        public void Commit(RepositoryCredentials credentials, string sessionKey)
        {
            Session(credentials, sessionKey, p => { p.Commit(sessionKey); return true; });
        }

        [WebMethod]
        public void Rollback(RepositoryCredentials credentials, string sessionKey)
        {
            Session(credentials, sessionKey, p => { p.Rollback(sessionKey); return true; });
        }

        [WebMethod]
        public bool HasOpenSession(RepositoryCredentials credentials, string sessionKey)
        {
            return Session(credentials, sessionKey, p => p.HasOpenSession());
        }

        [WebMethod]
        public void CloseSession(RepositoryCredentials credentials, string sessionKey)
        {
            // CloseSession does not go through Session, because it must also end the stored
            // context. The finally block ends and disposes that context even if the provider's
            // close throws.
            CheckAccess(credentials);
            var ctx = SessionContext(sessionKey);
            try
            {
                RepositoryProviderCollection.Instance.GetDefault(ctx).CloseSession(sessionKey);
            }
            finally
            {
                ContextManager.Instance.End(sessionKey);
                ctx.Dispose();
            }
        }

        [WebMethod]
        public ActionResult ExtractItem(RepositoryCredentials credentials, string sessionKey, Guid providerId, string key, byte[] item)
        {
            // overwrite is fixed to true here, because the client's call carries no such flag. Any
            // failure returns as an ActionResult rather than a fault.
            return Session(credentials, sessionKey, p => Run(() => p.ExtractItem(ReadItem(p, providerId, key, item), true)));
        }

        [WebMethod]
        public ActionResult PostProcess(RepositoryCredentials credentials, string sessionKey, Guid providerId, string key, byte[] item)
        {
            // Post-processing runs in the session context with overwrite set to true, and its
            // failures are wrapped by Run like extraction's.
            return Session(credentials, sessionKey, p => Run(() => p.PostProcess(ReadItem(p, providerId, key, item), true)));
        }

        [WebMethod]
        public bool TransferResources(RepositoryCredentials credentials, string sessionKey, ResourceTransfer[] resources)
        {
            // The transfers run against the session's provider, so they belong to the same
            // deployment as the extracted items.
            return Session(credentials, sessionKey, p => p.TransferResources(resources));
        }

        [WebMethod]
        public void ExecuteEvent(RepositoryCredentials credentials, string sessionKey, string eventAlias, string key, SerializableDictionary<string, string> parameters)
        {
            // A null key gives a null identifier, for events that are not tied to an item.
            Session(credentials, sessionKey, p => { p.ExecuteEvent(eventAlias, key == null ? null : new ItemIdentifier(key), parameters); return true; });
        }

        [WebMethod]
        public void ExecuteQueue(RepositoryCredentials credentials, string sessionKey, string queue)
        {
            // The named queue is executed in the session's context.
            Session(credentials, sessionKey, p => { p.ExecuteQueue(queue); return true; });
        }
    }
}
