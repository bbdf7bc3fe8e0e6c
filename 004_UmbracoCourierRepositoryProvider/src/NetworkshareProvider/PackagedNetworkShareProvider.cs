/*
 * Works as a repository that only stores revisions, one zip file per revision alias in a
 * configured folder. LoadSettings sets that folder, Connect checks that it exists, and revisions
 * are read from or written to the zips through RevisionPackage. Every item, resource, event and
 * comparison member throws NotSupportedException. The session members do nothing, so a
 * deployment's session calls pass through without effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core;
using Umbraco.Courier.RepositoryProviders.Webservices;

namespace Umbraco.Courier.RepositoryProviders.NetworkshareProvider
{
    /// <summary>
    /// A storage-only repository: revisions as zip files (<c>&lt;Path&gt;/&lt;alias&gt;.zip</c>) in a
    /// folder, e.g. a network share. Items cannot be packaged from or extracted into it.
    /// </summary>
    public class PackagedNetworkShareProvider : RepositoryProvider
    {
        public PackagedNetworkShareProvider()
        {
            Id = new Guid("{5A1E4C3B-7D2F-4B8E-9C61-2F0D3E8A4B17}");
            Name = "Packaged network share";
            Description = "Revisions stored as zip files in a folder";
        }

        /// <summary>Folder of the zip files.</summary>
        public string Path { get; set; }

        private string ZipFile(string alias)
        {
            // Combines the folder and alias, e.g. alias "rev1" gives <Path>/rev1.zip.
            return System.IO.Path.Combine(Path, alias + ".zip");
        }

        public override void LoadSettings(XmlNode settingsXml)
        {
            // A missing <path> node leaves Path as it was. A value starting with "~" is mapped as
            // a site path; any other value is used as given, trimmed.
            var path = settingsXml.SelectSingleNode("path");
            if (path != null)
                Path = path.InnerText.Trim().StartsWith("~") ? Context.Current.MapPath(path.InnerText.Trim()) : path.InnerText.Trim();
        }

        public override bool Connect(out string errorMsg)
        {
            // The empty message means success, so the result just tests its length.
            errorMsg = Directory.Exists(Path) ? string.Empty : "The folder " + Path + " does not exist";
            return errorMsg.Length == 0;
        }

        /// <summary>Reads an uploaded zip into a revision (items get their ids when a context is set).</summary>
        public Revision GetRevision(string alias, Stream zip)
        {
            return RevisionPackage.Read(alias, zip, ExecutionContext);
        }

        public override Revision GetRevision(string alias)
        {
            // File.OpenRead throws when no zip exists for the alias; the stream is closed once the
            // revision is read.
            using (var zip = File.OpenRead(ZipFile(alias)))
                return GetRevision(alias, zip);
        }

        public override void CommitRevision(Revision revision)
        {
            // Creates the folder if needed. File.Create replaces an existing zip of the same
            // alias.
            Directory.CreateDirectory(Path);
            using (var zip = File.Create(ZipFile(revision.Name)))
                RevisionPackage.Write(revision, zip);
        }

        public override string[] GetAvailableRevisions()
        {
            if (!Directory.Exists(Path))
                return new string[0];
            // A missing folder gives no revisions; otherwise the zip names are returned without
            // ".zip", sorted by name.
            return Directory.GetFiles(Path, "*.zip").Select(System.IO.Path.GetFileNameWithoutExtension).OrderBy(x => x).ToArray();
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Only builds the exception; each unsupported member throws it itself, so the throw
        /// happens in the member that was called.
        /// </summary>
        private static NotSupportedException StorageOnly()
        {
            return new NotSupportedException("The packaged network share only stores revisions; items cannot be packaged from or extracted into it.");
        }

        public override bool Exists(ItemIdentifier itemId) { throw StorageOnly(); }
        public override Item Package(ItemIdentifier itemId) { throw StorageOnly(); }
        public override ItemWithHash PackageAndHash(ItemIdentifier itemId) { throw StorageOnly(); }
        public override string SaveItem(Item item, string providerDirectory, string revisionAlias) { throw StorageOnly(); }
        public override byte[] GetResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias) { throw StorageOnly(); }
        public override bool HasResourceData(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias) { throw StorageOnly(); }
        public override string SaveResourceContents(ItemIdentifier itemId, Type itemType, Resource resource, string revisionAlias) { throw StorageOnly(); }
        public override SystemItem[] GetChildren(ItemIdentifier itemID) { throw StorageOnly(); }
        public override SystemItem[] GetRootItems(Guid providerID) { throw StorageOnly(); }
        public override RepositoryActionResponse ExtractItem(Item item, bool overWrite) { throw StorageOnly(); }
        public override RepositoryActionResponse PostProcess(Item item, bool overWrite) { throw StorageOnly(); }
        public override bool TransferResource(ResourceTransfer resource) { throw StorageOnly(); }
        public override bool TransferResources(ResourceTransfer[] resources) { throw StorageOnly(); }
        public override void ExecuteEvent(string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters) { throw StorageOnly(); }
        public override void ExecuteQueue(string queue) { throw StorageOnly(); }
        /// <summary>
        /// No database sits behind the share, so no session is ever open; the session members below
        /// accept any key and do nothing.
        /// </summary>
        public override bool HasOpenSession() { return false; }
        public override List<ItemConflict> Compare(Item item) { throw StorageOnly(); }
        public override string Hash(ItemIdentifier itemId) { throw StorageOnly(); }
        public override string Hash(Resource resourcePath) { throw StorageOnly(); }
        public override void OpenSession(string sessionKey) { }
        public override void CloseSession(string sessionKey) { }
        public override void Commit(string sessionKey) { }
        public override void Rollback(string sessionKey) { }
    }
}
