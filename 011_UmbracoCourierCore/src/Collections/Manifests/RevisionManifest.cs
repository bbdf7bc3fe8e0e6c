/*
 * Keeps a record of the items in a revision, grouped by provider, and stores it as manifest.xml in
 * a folder under the configured revisions path. The static factories turn a revision name into
 * that folder, reject names that resolve outside the revisions root, and then load the existing
 * manifest or create and save a new one. Load reads the metadata and provider nodes from XML, and
 * ToXml writes them back out, filling in a missing id or dates first. The parameterless Save needs
 * FullFileName, which Load, GetOrCreateFromFile or Save(string) set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using System.ComponentModel;

namespace Umbraco.Courier.Core.Collections.Manifests
{
    /// <summary>
    /// Only the id and providers members are marked for data-contract serialization, so
    /// description, dates and file name are carried only in the manifest XML.
    /// </summary>
    [DataContract]
    public class RevisionManifest
    {
        public string FullFileName { get; set; }
        public string Description { get; set; }
        [DataMember(Name = "id")]
        public Guid UniqueIdentifier { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        [DataMember(Name = "providers")]
        public List<Provider> Providers { get; set;}

        public RevisionManifest()
        {
            Providers = new List<Provider>();
            CreateDate = DateTime.Now;
            UpdateDate = DateTime.Now;
            // An empty id here is replaced with a fresh Guid the first time ToXml runs.
            UniqueIdentifier = Guid.Empty;
        }

        /// <summary>
        /// Items with a null or empty Id are dropped. The first item for a ProviderId creates that
        /// provider. A later item whose Id that provider already holds is ignored, so the first one
        /// added stays.
        /// </summary>
        public void Add(Item item)
        {
            if(String.IsNullOrEmpty(item.Id))
                return;

            var provider = this.Providers.FirstOrDefault(x => x.Id == item.ProviderId);
            if (provider == null)
            {
                provider = new Provider{ Id = item.ProviderId };
                provider.Items.Add(item);
                this.Providers.Add(provider);
            }
            else
            {
                var existingItem = provider.Items.FirstOrDefault(x => x.Id == item.Id);
                if (existingItem == null)
                {
                    provider.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// The name is trimmed, so " beta " maps to revisions/beta/manifest.xml. The uniqueId is
        /// used only if that file does not exist yet; an existing manifest keeps the id stored in
        /// it.
        /// </summary>
        public static RevisionManifest GetOrCreateFromRevisionName(string name, Guid uniqueId)
        {
            var revisionsPath = Context.Current.MapPath(Settings.revisionsPath);

            //Create the folder for this specific revision
            var revisionFolder = Path.Combine(revisionsPath, name.Trim());
            if (!IsInsideFolder(revisionsPath, revisionFolder))
                throw new ArgumentException("The revision name must refer to a folder inside the revisions folder", "name");
            if (!Directory.Exists(revisionFolder))
                Directory.CreateDirectory(revisionFolder);

            //Append the manifest file for revisions
            revisionsPath = Path.Combine(revisionsPath, name.Trim(), "manifest.xml");
            return GetOrCreateFromFile(revisionsPath, uniqueId);
        }

        /// <summary>
        /// The base path is normalised to end in exactly one separator, so a sibling folder such as
        /// "revisions2" does not pass as being inside "revisions". A name that resolves to the root
        /// itself, such as ".", gives a path without the trailing separator and so returns false.
        /// The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public static RevisionManifest CreateFromRevisionName(string name)
        {
            return GetOrCreateFromRevisionName(name, Guid.NewGuid());
        }

        /// <summary>
        /// Unlike the create path, this returns null instead of throwing when the name escapes the
        /// root, and it never creates a folder or file.
        /// </summary>
        public static RevisionManifest GetFromRevisionName(string name)
        {
            var revisionsPath = Context.Current.MapPath(Settings.revisionsPath);

            var revisionFolder = Path.Combine(revisionsPath, name.Trim());
            if (!IsInsideFolder(revisionsPath, revisionFolder))
                return null;
            if (!Directory.Exists(revisionFolder))
                return null;

            //Append the manifest file for revisions
            revisionsPath = Path.Combine(revisionsPath, name.Trim(), "manifest.xml");
            if (File.Exists(revisionsPath))
            {
                return Load(revisionsPath);
            }
            return null;
        }

        /// <summary>
        /// A new manifest is written to disk straight away, so a second call with the same file
        /// loads it and ignores its own uniqueId.
        /// </summary>
        public static RevisionManifest GetOrCreateFromFile(string filename, Guid uniqueId)
        {
           if (!File.Exists(filename))
           {
               var manifest = new RevisionManifest { FullFileName = filename, UniqueIdentifier = uniqueId };
               manifest.Save(filename);
               return manifest;
           }

            return Load(filename);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This is no longer used, use the overload that accepts a unique Id")]
        public static RevisionManifest CreateFromFile(string filename)
        {
            return GetOrCreateFromFile(filename, Guid.NewGuid());
        }

        /// <summary>
        /// Paths that begin with // search the whole owning document, not just the passed node.
        /// DateTime.Parse and the Guid constructor throw on text they cannot parse.
        /// </summary>
        private static RevisionManifest CreateFromXmlNode(XmlNode node)
        {
            var revision = new RevisionManifest();
            revision.Description = Helpers.Xml.GetNodeValue(node.SelectSingleNode("//metaData/description"));
            revision.CreateDate = DateTime.Parse(Helpers.Xml.GetNodeValue(node.SelectSingleNode("//metaData/createDate")));
            revision.UpdateDate = DateTime.Parse(Helpers.Xml.GetNodeValue(node.SelectSingleNode("//metaData/updateDate")));
            revision.UniqueIdentifier = new Guid(Helpers.Xml.GetNodeValue(node.SelectSingleNode("//metaData/uniqueIdentifier")));

            // This matches provider elements at any depth under the root manifest element, not
            // only direct children of providers.
            foreach (XmlNode providerNode in node.SelectNodes("/manifest//provider"))
            {
                revision.Providers.Add(Provider.CreateFromXmlNode(providerNode));
            }

            return revision;
        }

        public static RevisionManifest Load(string fullFileName)
        {
            if (File.Exists(fullFileName))
            {
                var doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(fullFileName);

                var root = doc.SelectSingleNode("//manifest");
                var manifest = CreateFromXmlNode(root);
                // Recording the path lets a later parameterless Save write back to the same file.
                manifest.FullFileName = fullFileName;
                return manifest;
            }
            return null;
        }

        public void Save()
        {
            if (String.IsNullOrEmpty(FullFileName))
                throw new FileNotFoundException("No filename associated to manifest");

            Save(FullFileName);
        }

        /// <summary>
        /// This replaces FullFileName, so later calls to Save() go to this new path.
        /// </summary>
        public void Save(string fullFileName)
        {
            FullFileName = fullFileName;
            XmlDocument doc = ToXml();            
            doc.Save(FullFileName);
        }

        /// <summary>
        /// This changes the object: a missing id or dates are filled in before writing. UpdateDate
        /// is not refreshed on each call; it is set only when it is still MinValue.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.CreateElement("manifest");

            if (UniqueIdentifier == default(Guid))
                UniqueIdentifier = Guid.NewGuid();
            if (CreateDate == DateTime.MinValue)
                CreateDate = DateTime.Now;
            if (UpdateDate == DateTime.MinValue)
                UpdateDate = DateTime.Now;

            // Container elements are made with empty text, and child elements are then appended to
            // them.
            XmlNode meta = Helpers.Xml.addTextNode(doc, "metaData", "");
            meta.AppendChild(Helpers.Xml.addTextNode(doc, "description", Description));
            meta.AppendChild(Helpers.Xml.addTextNode(doc, "uniqueIdentifier", UniqueIdentifier.ToString()));
            meta.AppendChild(Helpers.Xml.addTextNode(doc, "createDate", XmlConvert.ToString(CreateDate)));
            meta.AppendChild(Helpers.Xml.addTextNode(doc, "updateDate", XmlConvert.ToString(UpdateDate)));
            node.AppendChild(meta);

            XmlNode providersNode = Helpers.Xml.addTextNode(doc, "providers", "");
            foreach (var item in Providers)
            {
                // ImportNode makes a deep copy of each provider's XML in this document so it can
                // be appended here.
                providersNode.AppendChild(doc.ImportNode(item.ToXml(), true));
            }
            node.AppendChild(providersNode);

            doc.AppendChild(node);
            return doc;
        }
    }
}
