/*
 * Works as the repository for the running site itself. Packaging, extraction, comparison and child
 * listing go to the item provider registered for each item's provider id. Revisions are read from
 * and written to a folder per alias under the revisions path, with stored revisions cached in the
 * execution context. Session calls go straight to the execution context's database persistence.
 * OpenSession must run before extraction so its writes share one transaction, which Commit or
 * Rollback then ends, and Dispose closes a session still open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core;
using Core = Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.RepositoryProviders
{
    /// <summary>
    /// The default repository: this site. Items are packaged from and extracted into this site's
    /// database through the item providers, revisions are folders under the revisions path.
    /// </summary>
    public class LocalRepositoryProvider : RepositoryProvider
    {
        public LocalRepositoryProvider()
        {
            // A fixed GUID, so every instance reports the same provider identity.
            Id = new Guid("{E0472598-E73B-11DF-9492-0800200C9A67}");
            Name = "Local";
            Description = "This site: its database, files and local revisions";
        }

        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        private bool _disposed;

        private ItemProvider ItemProvider(Guid providerId)
        {
            // Looked up on each call, bound to this provider's execution context.
            return ItemProviderCollection.Instance.GetProvider(providerId, ExecutionContext);
        }

        private static string RevisionFolder(string revisionAlias)
        {
            // The revision's folder is the mapped revisions path plus the alias, e.g. the alias
            // "rev1" gives <revisions>/rev1.
            return Path.Combine(Context.Current.MapPath(Core.Settings.revisionsPath), revisionAlias);
        }

        /// <summary>The file of a stored resource: "../x" is a file of the revision folder itself, anything else lives under resources/.</summary>
        private static string ResourceFile(Resource resource, string revisionAlias)
        {
            var root = RevisionFolder(revisionAlias);
            // A null path counts as empty; a leading "~" is dropped and backslashes become "/". So
            // "~/css/a.css" becomes "/css/a.css" and goes under resources/, while "../x.xml" maps
            // to <revision>/x.xml.
            var storagePath = (resource.TemporaryStoragePath ?? "").TrimStart('~').Replace('\\', '/');
            var path = storagePath.StartsWith("../")
                ? Path.Combine(root, storagePath.Substring(3))
                : Path.Combine(root, Core.Settings.ResourcesFolderName, storagePath.TrimStart('/'));
            // GetFullPath resolves any ".." segments before the check. The trailing separator on
            // the root makes a sibling such as "rev10" fail a check against "rev1"; any path
            // outside the folder throws.
            var full = Path.GetFullPath(path);
            if (!full.StartsWith(Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The resource storage path points outside the revision folder: " + resource.TemporaryStoragePath);
            return full;
        }

        /// <summary>The site file a resource is packaged from (or extracted to).</summary>
        private static string SiteFile(Resource resource)
        {
            // PackageFromPath wins when set; null is returned when neither path is set.
            var path = string.IsNullOrEmpty(resource.PackageFromPath) ? resource.ExtractToPath : resource.PackageFromPath;
            return string.IsNullOrEmpty(path) ? null : Context.Current.MapPath(path);
        }

        public override void LoadSettings(XmlNode settingsXml)
        {
            // nothing to read: the local repository is this site
        }

        public override bool Exists(ItemIdentifier itemId)
        {
            try
            {
                // A null package counts as absent too.
                return Package(itemId) != null;
            }
            catch (Exception ex)
            {
                // Any failure while packaging means "not found" here: it is logged at debug level,
                // not rethrown.
                CourierLogHelper.Debug<LocalRepositoryProvider>("Item " + itemId + " not found: " + ex.Message);
                return false;
            }
        }

        public override Item Package(ItemIdentifier itemId)
        {
            return ItemProvider(itemId.ProviderId).Package(itemId);
        }

        public override ItemWithHash PackageAndHash(ItemIdentifier itemId)
        {
            var item = Package(itemId);
            if (item == null)
                return null;
            // Null when the item can't be packaged; otherwise the hash is taken from the same
            // packaged instance.
            return new ItemWithHash { Item = item, Hash = item.GetHash() };
        }

        public override string Hash(ItemIdentifier itemId)
        {
            var item = Package(itemId);
            // A missing item hashes to the empty string.
            return item == null ? "" : item.GetHash();
        }

        public override string Hash(Resource resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath.ExtractToPath))
                return "";
            var file = Context.Current.MapPath(resourcePath.ExtractToPath);
            // Only resources with an extract path are hashed. The flag passed to CheckSum is false
            // just for paths starting with "/media/".
            return IO.CheckSum(file, !resourcePath.ExtractToPath.StartsWith("/media/"));
        }

        public override string SaveItem(Item item, string providerDirectory, string revisionAlias)
        {
            // The returned path is relative to the revision folder:
            // <RevisionFolderName>/<providerDirectory>/<sanitized name>.<fileExt>.
            var relative = Path.Combine(Core.Settings.RevisionFolderName, providerDirectory, IO.SanitizeFileName(item.CourierFileName) + "." + Core.Settings.fileExt);
            var path = Path.Combine(RevisionFolder(revisionAlias), relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Serialized with the item's runtime type, so subclass members are written too.
            Serializer.SerializeToFile(item, item.GetType(), path);
            return relative;
        }

        public override string SaveResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias)
        {
            var path = ResourceFile(resource, revisionAlias);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Null contents write an empty file. Unlike SaveItem, the full path is returned.
            File.WriteAllBytes(path, resource.ResourceContents ?? new byte[0]);
            return path;
        }

        /// <summary>The .courier files of a stored revision, read once per context.</summary>
        private Revision StoredRevision(string revisionAlias)
        {
            // The first call for an alias reads the revision folder. Later calls in the same
            // execution context get the cached Revision from ContextCache, keyed by type name and
            // alias.
            return (Revision)ExecutionContext.ContextCache.GetOrAdd(typeof(LocalRepositoryProvider) + "-revision-" + revisionAlias,
                o => new RevisionStorage(ExecutionContext).GetFromDirectory(revisionAlias, revisionAlias));
        }

        private RevisionItem StoredItem(ItemIdentifier itemId, string revisionAlias)
        {
            // Null when no stored entry has an equal ItemId.
            return StoredRevision(revisionAlias).RevisionCollection.Values.FirstOrDefault(x => itemId.Equals(x.ItemId));
        }

        public override byte[] GetResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias)
        {
            // A null alias means the live site: the site file is read and resource.NotFound
            // records whether it was missing.
            if (revisionAlias == null)
            {
                var file = SiteFile(resource);
                resource.NotFound = file == null || !File.Exists(file);
                return resource.NotFound ? null : File.ReadAllBytes(file);
            }

            // An empty extract path marks the item's own serialized file, not a resource file.
            if (string.IsNullOrEmpty(resource.ExtractToPath))
            {
                // the item itself: its .courier file
                var stored = itemId == null ? null : StoredItem(itemId, revisionAlias);
                if (stored == null)
                    return null;
                using (var stream = stored.GetFileStream())
                    return stream == null ? null : IO.ReadToEnd(stream);
            }

            // Missing revision resource files give null; ResourceFile still throws for paths
            // outside the revision folder.
            var path = ResourceFile(resource, revisionAlias);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public override bool HasResourceData(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias)
        {
            // Follows the same three cases as GetResourceContents (site file, stored item,
            // revision resource) but only checks for existence.
            if (revisionAlias == null)
            {
                var file = SiteFile(resource);
                return file != null && File.Exists(file);
            }
            if (string.IsNullOrEmpty(resource.ExtractToPath))
                return itemId != null && StoredItem(itemId, revisionAlias) != null;
            return File.Exists(ResourceFile(resource, revisionAlias));
        }

        public override SystemItem[] GetChildren(ItemIdentifier itemID)
        {
            // Children come from the item provider of the parent's provider id.
            return ItemProvider(itemID.ProviderId).AvailableSystemItems(itemID).ToArray();
        }

        public override SystemItem[] GetRootItems(Guid providerID)
        {
            return ItemProvider(providerID).AvailableSystemItems().ToArray();
        }

        private RepositoryActionResponse Response(Item result)
        {
            // Every extraction response carries this provider's session key and the meta data of
            // the resulting item.
            var response = new RepositoryActionResponse { SessionKey = SessionKey, Item = result };
            response.SetItemMeta(result);
            return response;
        }

        public override RepositoryActionResponse ExtractItem(Item item, bool overWrite)
        {
            // overwriting is decided before this call (the extraction compares hashes)
            var provider = item.Provider ?? ItemProvider(item.ItemId.ProviderId);
            return Response(provider.Extract(item));
        }

        public override RepositoryActionResponse PostProcess(Item item, bool overWrite)
        {
            var provider = item.Provider ?? ItemProvider(item.ItemId.ProviderId);
            return Response(provider.PostProcess(item));
        }

        public override bool TransferResource(ResourceTransfer resource)
        {
            var bytes = resource.Resource.ResourceContents;
            // Without contents the transfer is reported as failed and nothing is written.
            if (bytes == null)
                return false;
            resource.Resource.Extract(bytes, resource.OverWrite);
            return true;
        }

        public override bool TransferResources(ResourceTransfer[] resources)
        {
            var all = true;
            foreach (var resource in resources)
                all &= TransferResource(resource);
            return all;
        }

        public override void ExecuteEvent(string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // Events run in this process, against this context.
            ExecutionContext.Events.ExecuteLocalEvent(eventAlias, itemId, parameters, ExecutionContext);
        }

        public override void ExecuteQueue(string queue)
        {
            // tasks run on background threads: batched cache messages are flushed when done
            using (new DistributedCacheHelper(msg => CourierLogHelper.Info<LocalRepositoryProvider>(msg), CourierLogHelper.Error<LocalRepositoryProvider>))
            {
                // The helper is disposed when the queue is done, even when a task throws.
                ExecutionContext.Events.ExecuteLocalQueue(SessionKey, queue, ExecutionContext);
            }
        }

        public override void OpenSession(string sessionKey)
        {
            var db = ExecutionContext.DatabasePersistence;
            // The order matters: the session key is initialized, the session opened, then the
            // transaction begun. Later writes then share the transaction that Commit or Rollback
            // ends, and events queued for DBTransactionComplete wait for that commit.
            db.Initialize(sessionKey);
            db.OpenSession(sessionKey);
            db.BeginTransaction(sessionKey);
        }

        public override void CloseSession(string sessionKey)
        {
            ExecutionContext.DatabasePersistence.CloseSession(sessionKey);
        }

        public override void Commit(string sessionKey)
        {
            ExecutionContext.DatabasePersistence.CommitTransaction(sessionKey);
        }

        public override void Rollback(string sessionKey)
        {
            ExecutionContext.DatabasePersistence.Rollback(sessionKey);
        }

        public override bool HasOpenSession()
        {
            return ExecutionContext.DatabasePersistence.SessionOpened;
        }

        public override List<ItemConflict> Compare(Item item)
        {
            // The provider gives conflicts grouped per key; they are flattened into one list, and
            // a null result becomes an empty list.
            var conflicts = ItemProvider(item.ItemId.ProviderId).Compare(item);
            if (conflicts == null)
                return new List<ItemConflict>();
            return conflicts.Values.SelectMany(x => x).ToList();
        }

        public override Revision GetRevision(string alias)
        {
            // Reads the folder on every call, without the ContextCache used by StoredRevision.
            return new RevisionStorage(ExecutionContext).GetFromDirectory(alias, alias);
        }

        public override void CommitRevision(Revision revision)
        {
            var storage = new RevisionStorage(ExecutionContext);
            // Items are saved first, then resources, then virtual resources. A committed event is
            // raised after each file, named by its collection key.
            foreach (var entry in revision.RevisionCollection)
            {
                storage.SaveRevisionItem(entry.Value, revision.Name);
                OnRevisionItemCommitted(new RevisionFileEventArgs { Name = entry.Key });
            }
            foreach (var entry in revision.ResourceCollection)
            {
                storage.SaveResourceItem(entry.Value, revision.Name);
                OnRevisionResourceCommitted(new RevisionFileEventArgs { Name = entry.Key });
            }
            foreach (var entry in revision.VirtualResourceCollection)
            {
                // The key has its backslashes made "/" and its leading "~" and "/" removed, and
                // lands under the virtual resources folder; a path resolving outside the revision
                // folder throws.
                var path = Path.Combine(RevisionFolder(revision.Name), Core.Settings.VirtualResourcesFolderName, entry.Key.Replace('\\', '/').TrimStart('~', '/'));
                if (!Path.GetFullPath(path).StartsWith(Path.GetFullPath(RevisionFolder(revision.Name)), StringComparison.OrdinalIgnoreCase))
                    throw new UnauthorizedAccessException("The path '" + entry.Key + "' is outside of the revision folder.");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Null content writes an empty file.
                File.WriteAllBytes(path, entry.Value.FileContent ?? new byte[0]);
                OnRevisionResourceCommitted(new RevisionFileEventArgs { Name = entry.Key });
            }
        }

        public override string[] GetAvailableRevisions()
        {
            return new RevisionStorage(ExecutionContext).GetAllLocalRevisions().ToArray();
        }

        public override void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            try
            {
                var ctx = ExecutionContext;
                // A session is closed only if persistence reports one open. Failures are logged
                // and swallowed, so Dispose does not throw from here.
                if (ctx != null && ctx.DatabasePersistence != null && ctx.DatabasePersistence.SessionOpened)
                    CloseSession(SessionKey);
            }
            catch (Exception ex)
            {
                CourierLogHelper.Error<LocalRepositoryProvider>("Could not close the session", ex);
            }
        }
    }
}
