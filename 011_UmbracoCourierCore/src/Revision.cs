using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Serialization;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Holds one revision's item files, its resource files and the manifest found in its folder.
    /// Dispose only empties the three dictionaries.
    /// </summary>
    [Serializable]
    public class Revision : IDisposable
    {
        #region Constructors

        /// <summary>
        /// All three dictionaries and the provider list start empty and not null, so lookups on a
        /// new instance do not throw.
        /// </summary>
        public Revision()
        {
            RevisionCollection = new SerializableDictionary<string, RevisionItem>();
            ResourceCollection = new SerializableDictionary<string, ResourceItem>();
            VirtualResourceCollection = new SerializableDictionary<string, ResourceItem>();
            ItemProviderIDCollection = new List<Guid>();
        }

        ~Revision()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        #endregion

        #region Properties

        public string Directory { get; set; }
        public DateTime LastModified { get; set; }

        public XmlDocument MD5ChecksumFile
        {
            get
            {
                var doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the
                // checksum file refers to.
                doc.XmlResolver = null;
                doc.Load(this.Md5ChecksumFileName);
                return doc;
            }
        }

        private RevisionManifest _manifest;
        public RevisionManifest Manifest
        {
            get
            {
                // The manifest is read from disk once per instance. Later calls return the same
                // object, even if Directory changes.
                if (_manifest == null)
                {
                    if (!File.Exists(manifestFileName))
                    {
                        //try creating the revision based on its dir name if 
                        // the manifest file doesn't exist
                        // Create it where it is loaded from (Directory-based path).
                        RevisionManifest.GetOrCreateFromFile(manifestFileName, Guid.NewGuid());
                    }

                    _manifest = RevisionManifest.Load(manifestFileName);
                }
                return _manifest;
            }
        }

        private bool _disposed = false;

        private string _md5FileName = "";
        /// <summary>
        /// Directory must be set before this is read, or Contains throws. A value without "/" is
        /// taken as a folder name under Settings.revisionsPath. A value with "/" is mapped as a
        /// virtual path.
        /// </summary>
        private string Md5ChecksumFileName
        {
            get
            {
                if (string.IsNullOrEmpty(_md5FileName))
                {
                    var dir = this.Directory;

                    if (!dir.Contains("/"))
                        dir = Context.Current.MapPath(Path.Combine(Settings.revisionsPath, dir));
                    else
                        dir = Context.Current.MapPath(dir);

                    //Load the MD5 file
                    _md5FileName = System.IO.Directory.GetFiles(dir, "*.md5", SearchOption.TopDirectoryOnly).FirstOrDefault();
                }
                // If the folder has no .md5 file, this is null and nothing is cached, so the
                // folder is searched again on the next read.
                return _md5FileName;
            }
        }

        private string _manifestFileName = "";
        public string manifestFileName
        {
            get
            {
                // The path is cached after the first read, so setting Directory afterwards does
                // not change it.
                if (string.IsNullOrEmpty(_manifestFileName))
                {
                    var dir = this.Directory;

                    if (!dir.Contains("/"))
                        dir = Context.Current.MapPath(Path.Combine(Settings.revisionsPath, dir));
                    else
                        dir = Context.Current.MapPath(dir);

                    _manifestFileName = Path.Combine(dir, "manifest.xml");
                }
                return _manifestFileName;
            }
        }

        public string Name { get; set; }

        #endregion

        #region ICourierRevision Members

        /// <summary>
        /// Collection of Courier2 object files.
        /// </summary>
        public SerializableDictionary<string, RevisionItem> RevisionCollection { get; set; }

        /// <summary>
        /// A Virtual Path Collection of files to serialize
        /// </summary>
        public SerializableDictionary<string, ResourceItem> VirtualResourceCollection { get; set; }

        /// <summary>
        /// File/Folder containing any resources (files, folders, etc.) the Courier2 object has been packaged with.
        /// These can be anything that doesn't have an object, folders, files, etc.
        /// </summary>
        public SerializableDictionary<string, ResourceItem> ResourceCollection { get; set; }

        public List<Guid> ItemProviderIDCollection { get; set; }

        public DependencyGraph Graph { get; set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose is called to clean up resources
        /// </summary>
        public void Dispose()
        {
            // Dispose of all internal collections to free up memory
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            // (since it's being handled via the Dispose() method)
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears up the set of items contained in the revision
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (_disposed)
            {
                // Only the first call does any work. Later calls, including the finalizer's,
                // return here.
                return;
            }

            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            if (disposing)
            {
                // Only the managed dictionaries are cleared, and only on an explicit Dispose. The
                // finalizer path just sets the flag.
                if (RevisionCollection != null)
                    RevisionCollection.Clear();
                if (ResourceCollection != null)
                    ResourceCollection.Clear();
                if (VirtualResourceCollection != null)
                    VirtualResourceCollection.Clear();
            }

            // Note disposing has been done.
            _disposed = true;
        }

        #endregion

        /// <summary>
        /// Returns all resources included in the serialized revision
        /// </summary>
        /// <returns></returns>
        public SerializableDictionary<string, ResourceItem> GetAllResources()
        {
            return this.ResourceCollection;
        }


        public SerializableDictionary<string, RevisionItem> GetAllRevisionItems()
        {
            return RevisionCollection;
        }

        /// <summary>
        /// Gets the content for a revision resource given a relative path
        /// </summary>
        /// <param name="relativePath">Relative path to the resource (i.e., ~/app_plugins/msnap/css/test.css)</param>
        /// <returns>The revision full content</returns>
        public byte[] GetResourceContent(string relativePath)
        {
            // The lookup key always has one leading "/" and no "~". Both "~/css/a.css" and
            // "css/a.css" become "/css/a.css".
            const string toppath = "/";
            var fullRelativePath = relativePath.TrimStart(new[] { '~' });
            var cpath = toppath + fullRelativePath.TrimStart(new[] { '/' });
            // Lookup order is stored resources, then virtual resources, then the file on disk. The
            // first hit wins.
            if (ResourceCollection.ContainsKey(cpath))
                return ResourceCollection[cpath].FileContent;
            if (VirtualResourceCollection.ContainsKey(cpath))
                return VirtualResourceCollection[cpath].FileContent;

            //It still wasn't found...
            var path = Context.Current.MapPath(relativePath);
            // The disk fallback uses the path as given, not the normalized key.
            if (File.Exists(path))
                return File.ReadAllBytes(path);

            //Still nothing...
            return null;
        }

        public SerializableDictionary<string, RevisionItem> GetAllRevisionItems(Guid providerId)
        {
            var outDict = new SerializableDictionary<string, RevisionItem>();
            // Items with no ItemId are left out. The returned dictionary is new, but it holds the
            // same item objects.
            foreach (var item in RevisionCollection.Where(x => x.Value.ItemId != null && x.Value.ItemId.ProviderId == providerId))
            {
                outDict.Add(item.Key, item.Value);
            }
            return outDict;
        }

        /// <summary>
        /// Does nothing if the folder does not exist. By default it scans every subfolder for
        /// "*.courier" files.
        /// </summary>
        public void AddFolderToManifest(ExecutionContext ctx, string directory, string filter = "*.courier", SearchOption searchOption = SearchOption.AllDirectories)
        {
            if (System.IO.Directory.Exists(directory))
            {
                var itemsWithNoId = new List<RevisionItem>();
                var providerArray = ItemProviderIDCollection;
                var files = new DirectoryInfo(directory);
                foreach (var fileDir in files.GetFiles(filter, searchOption))
                {
                    // The below check ensures the processing of directories that start with a "." are skipped...
                    // This takes care of the .courier-revisions folder but also StyleCop/TFS /Git Integration files
                    // Also ignores any md5 files and anything inside a __backup path
                    if (!fileDir.Directory.Name.StartsWith(".") && fileDir.Extension != ".md5" && !fileDir.FullName.Contains("__backup"))
                    {
                        // The key is only the parent folder name plus the file name. For example,
                        // ...\rev\documents\home.courier and ...\old\documents\home.courier both
                        // become "documents" + DirSepChar + "home.courier".
                        var filepath = fileDir.Directory.Name + IO.DirSepChar + fileDir.Name;
                        try
                        {
                            var rItem = new RevisionItem {FilePath = filepath};
                            rItem.SetAbsoluteFilePath(fileDir.FullName);

                            using (var f = File.OpenRead(fileDir.FullName))
                            {
                                ItemIdentifier itemId = null;
                                string name = "";
                                Serializer.GetIdentifier(ctx, f, ref itemId, ref name);

                                rItem.Name = name;
                                rItem.ItemId = itemId;
                                rItem.InternalFile = false;

                                // If the file has no Id or ProviderId, itemId stays null and this
                                // line throws. The catch below logs the file and rethrows.
                                if (!providerArray.Contains(itemId.ProviderId))
                                    providerArray.Add(itemId.ProviderId);

                                itemsWithNoId.Add(rItem);

                            }
                        }
                        catch (Exception ex)
                        {
                            CourierLogHelper.Error<Revision>("Could not get the ItemIdentifier in file " + fileDir.FullName, ex);
                            // Rethrowing stops the scan. Because items are only added after the
                            // loop, a failed scan adds no items to RevisionCollection.
                            throw;
                        }

                        
                    }
                }

                foreach (var rItem in itemsWithNoId)
                {
                    // The first item with a given key is kept, whether it was already in the
                    // collection or came earlier in this scan. Later duplicates are dropped.
                    if (!RevisionCollection.ContainsKey(rItem.FilePath))
                        RevisionCollection.Add(rItem.FilePath, rItem);
                }
            }
        }

        /// <summary>
        /// Saves the manifest, normally used when trying to re-gen the __courier.xml file
        /// </summary>
        public void SaveManifest()
        {
            SaveManifest(this.manifestFileName);
        }

        public void SaveManifest(string manifestPath)
        {
            // Saves only if the Manifest property has already loaded the manifest. Otherwise
            // nothing is written and no file is created.
            if (_manifest != null)
            {
                _manifest.UpdateDate = DateTime.Now;
                _manifest.Save(manifestPath);
            }        
        }

        /// <summary>
        /// Returns all revisions items that are stored in a virtual path - aka shared/external files
        /// </summary>
        /// <returns></returns>
        public SerializableDictionary<string, ResourceItem> GetAllVirtualResources()
        {
            return this.VirtualResourceCollection;
        }
    }
}
