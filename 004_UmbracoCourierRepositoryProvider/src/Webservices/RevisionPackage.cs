/*
 * Packs a Courier revision into a single zip and unpacks it again, so a revision can travel as one
 * stream. Write walks the revision's item, resource and virtual resource collections and stores
 * each entry under a folder prefix, with keys normalized by EntryPath. ToZip wraps Write to return
 * a byte array. Read reverses the mapping by entry prefix and rebuilds the keys. Entries outside
 * the three folders come back as "../" resources, which matches how Write stores such keys.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Serialization;

namespace Umbraco.Courier.RepositoryProviders.Webservices
{
    /// <summary>
    /// A revision as one zip: the entries mirror the revision folder (revision/..., resources/...,
    /// virtualresources/..., and the revision folder's own files at the root).
    /// </summary>
    public static class RevisionPackage
    {
        private const string RevisionFolder = "revision/";
        private const string ResourcesFolder = "resources/";
        private const string VirtualResourcesFolder = "virtualresources/";

        /// <summary>
        /// Turns a collection key into a zip entry path. Backslashes become slashes, then leading
        /// tildes and slashes are removed, so both "~/css/site.css" and "\css\site.css" give
        /// "css/site.css".
        /// </summary>
        private static string EntryPath(string key)
        {
            return key.Replace('\\', '/').TrimStart('~').TrimStart('/');
        }

        /// <summary>
        /// A null content still creates the entry, which then reads back as empty.
        /// </summary>
        private static void Add(ZipArchive zip, string name, byte[] content)
        {
            var entry = zip.CreateEntry(name);
            using (var stream = entry.Open())
                if (content != null)
                    stream.Write(content, 0, content.Length);
        }

        public static void Write(Revision revision, Stream output)
        {
            // leaveOpen is true, so the caller's stream stays usable after the zip is disposed.
            // Disposing the archive at the end of this block writes its central directory.
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                foreach (var item in revision.RevisionCollection)
                {
                    // Items whose file stream is null get no entry, so they are absent after Read.
                    using (var content = item.Value.GetFileStream())
                    {
                        if (content == null)
                            continue;
                        var entry = zip.CreateEntry(RevisionFolder + EntryPath(item.Key));
                        using (var stream = entry.Open())
                            content.CopyTo(stream);
                    }
                }
                // A resource key "~/img/a.png" is stored as "resources/img/a.png" and reads back
                // as "/img/a.png", so the tilde is not kept.
                foreach (var resource in revision.ResourceCollection)
                {
                    // "../name" is a file of the revision folder itself
                    var name = resource.Key.Replace('\\', '/').StartsWith("../")
                        ? resource.Key.Substring(3)
                        : ResourcesFolder + EntryPath(resource.Key);
                    Add(zip, name, resource.Value.FileContent);
                }
                foreach (var resource in revision.VirtualResourceCollection)
                    Add(zip, VirtualResourcesFolder + EntryPath(resource.Key), resource.Value.FileContent);
            }
        }

        public static byte[] ToZip(Revision revision)
        {
            using (var output = new MemoryStream())
            {
                // Write has already disposed the archive, so the bytes returned here hold a
                // complete zip.
                Write(revision, output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads a zip into a revision named <paramref name="alias"/>. With a context the items get
        /// their ids from their XML.
        /// </summary>
        public static Revision Read(string alias, Stream zipStream, ExecutionContext ctx)
        {
            var revision = new Revision { Name = alias };
            using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
            {
                foreach (var entry in zip.Entries)
                {
                    // Backslash separators are treated like slashes, so the prefix checks and the
                    // ".." test below see one form.
                    var name = entry.FullName.Replace('\\', '/');
                    if (name.EndsWith("/"))
                        continue; // a folder
                    // Any ".." segment aborts the whole read with an exception, and no partial
                    // revision is returned.
                    if (name.Split('/').Contains(".."))
                        throw new UnauthorizedAccessException("The zip entry '" + entry.FullName + "' points outside of the revision.");

                    byte[] content;
                    using (var stream = entry.Open())
                        content = IO.ReadToEnd(stream);

                    if (name.StartsWith(RevisionFolder))
                    {
                        // The key swaps each slash for IO.DirSepChar, and the name starts as the
                        // file name without extension. For example, "revision/documents/home.xml"
                        // gives the name "home".
                        var key = name.Substring(RevisionFolder.Length).Replace('/', IO.DirSepChar);
                        var item = new RevisionItem { FilePath = key, FileContent = content, Name = Path.GetFileNameWithoutExtension(key) };
                        // With a context, the identifier and name are read from the content as
                        // XML, and the file name is only the starting value. Without a context the
                        // item gets no ItemId.
                        if (ctx != null)
                        {
                            ItemIdentifier itemId = null;
                            string itemName = item.Name;
                            using (var xml = new MemoryStream(content))
                                Serializer.GetIdentifier(ctx, xml, ref itemId, ref itemName);
                            item.ItemId = itemId;
                            item.Name = itemName;
                        }
                        // This is an indexer assignment, so a later entry with the same key
                        // replaces an earlier one.
                        revision.RevisionCollection[key] = item;
                    }
                    else if (name.StartsWith(ResourcesFolder))
                    {
                        // The leading slash is restored, so "resources/css/site.css" becomes the
                        // key "/css/site.css".
                        var key = "/" + name.Substring(ResourcesFolder.Length);
                        revision.ResourceCollection[key] = new ResourceItem { FilePath = key, FileContent = content, Name = Path.GetFileName(key) };
                    }
                    else if (name.StartsWith(VirtualResourcesFolder))
                    {
                        var key = "/" + name.Substring(VirtualResourcesFolder.Length);
                        revision.VirtualResourceCollection[key] = new ResourceItem { FilePath = key, FileContent = content, Name = Path.GetFileName(key), Virtual = true };
                    }
                    else
                    {
                        // A root entry "manifest.xml" becomes the key "../manifest.xml", which
                        // Write turns back into "manifest.xml".
                        var key = "../" + name;
                        revision.ResourceCollection[key] = new ResourceItem { FilePath = key, FileContent = content, Name = name };
                    }
                }
            }
            return revision;
        }
    }
}
