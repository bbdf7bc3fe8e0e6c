using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.ProviderModel;
using System.Threading;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Configuration;
using Umbraco.Courier.Core.Configuration;
using System.Collections;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Enums;
using RevisionManifest = Umbraco.Courier.Core.Collections.Manifests.RevisionManifest;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.ExtensionMethods;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.Notifier;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.Core.Licensing;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// This class is responsible for packaging courier items into revisions
    /// </summary>
    [Obsolete("Use Core.Packaging.RevisionPackaging instead")]
    public class PackagingManager : LicenseBaseClass, IDisposable
    {
        #region "Events"

        /// <summary>
        /// Occurs after a single <see cref="Resource"/> has been generated when calling <see cref="PackagingManager.PackageQueue()"/>.
        /// </summary>
        public event EventHandler<ResourceEventArgs> PackagedItemResource;

        /// <summary>
        /// Occurs after a single <see cref="Item"/> has been fully packaged out to a courier item and all of its resources, and written to a file
        /// </summary>
        public event EventHandler<ItemEventArgs> PackagedItem;
        /// <summary>
        /// Occurs after collection of <see cref="Item"/> has been fully packaged back into the revision store
        /// </summary>
        public event EventHandler<ItemEventArgs> PackagedItemResources;

        /// <summary>
        /// Occurs after the entire revision queue has been processed and all content has been written to the revision store
        /// </summary>
        public event EventHandler<PackagingEventArgs> Completed;

        /// <summary>
        /// Occurs prior to a <see cref="Resource"/> being packaged
        /// </summary>
        public event EventHandler<ResourceEventArgs> PackagingItemResource;

        /// <summary>
        /// Occurs prior to an <see cref="Item"/> being packaged
        /// </summary>
        public event EventHandler<ItemEventArgs> PackagingItem;

        /// <summary>
        /// Occurs prior to the collection of <see cref="Item"/> being packaged
        /// </summary>
        public event EventHandler<ItemEventArgs> PackagingItemResources;

        /// <summary>
        /// Occurs prior to the revision <see cref="PackagingManager.Queue"/> being packaged
        /// </summary>
        public event EventHandler<PackagingEventArgs> Packaging;

        /// <summary>
        /// Occurs after the <see cref="ItemIdentifier"/> has been added to the <see cref="PackagingManager.Queue"/>
        /// </summary>
        public event EventHandler<ItemEventArgs> AddedItem;

        /// <summary>
        /// Occurs prior to an <see cref="ItemIdentifier"/> being added to the <see cref="PackagingManager.Queue"/>
        /// </summary>
        public event EventHandler<ItemEventArgs> AddingItem;

        /// <summary>
        /// Occurs after the revision <see cref="PackagingManager.Queue"/> has been packaged
        /// </summary>
        public event EventHandler<PackagingEventArgs> Packaged;

        /// <summary>
        /// Occurs after the entire revision queue has been processed, prior to the checksums being written to the revision store
        /// </summary>
        public event EventHandler<PackagingEventArgs> Completing;

        #endregion

        #region "Fields"
        /// <summary>
        /// Created lazily by the checksums property and set back to null after a completed run, so
        /// each run writes into a fresh document.
        /// </summary>
        private XmlDocument m_checksums;
        private ItemIdentifierCollection m_packagingQueue;
        private ExecutionContext m_context;

        /// <summary>
        /// Default output folder. Load replaces it, and every folder helper is rebuilt from this
        /// value on each call.
        /// </summary>
        private string m_OutputDirectory = Context.Current.MapPath(Settings.revisionsPath);
        private SettingsManager m_Settings = Context.Current.Settings;

        /// <summary>
        /// Repository Instance
        /// </summary>
        private Repository m_RemoteRepository = null;
        /// <summary>
        /// Packaging and child lookups cast this provider to IPackagingTarget with "as". If it does
        /// not implement that interface the cast yields null and the call throws.
        /// </summary>
        private RepositoryProvider m_RepositoryProvider = Umbraco.Courier.Core.ProviderModel.RepositoryProviderCollection.Instance.Default;
        /// <summary>
        /// Only EnableRemoteExtraction sets this to true. Nothing shown sets it back.
        /// </summary>
        private bool m_RemoteExtractionEnabled = false;

        // dictionary to hold the checksums
        private Dictionary<string, XmlNode> checksumList = new Dictionary<string, XmlNode>();
        #endregion

        /// <summary>
        /// a list of files that make up the collected files in the packaging manager
        /// </summary>
        private XmlDocument checksums { get { if (m_checksums == null) m_checksums = new XmlDocument(); return m_checksums; } }

        static PackagingManager Instance { get { return Singleton<PackagingManager>.Instance; } }

        /// <summary>
        /// Gets or sets Output Directory that will be used for the packaging manager
        /// </summary>
        public string OutputDirectory { get { return m_OutputDirectory; } set { m_OutputDirectory = value; } }

        /// <summary>
        /// Gets the packaging queue.
        /// </summary>
        public ItemIdentifierCollection Queue
        {
            // Created on first access. completeQueue sets the field to null, so the next access
            // after a completed run returns a new empty queue.
            get { if (m_packagingQueue == null) m_packagingQueue = new ItemIdentifierCollection(); return m_packagingQueue; }
        }

        /// <summary>
        /// enables the packaging manager with a remote repository
        /// </summary>
        /// <param name="repository"></param>
        public void SetRepository(Repository repository)
        {

            // Only packaging targets are accepted. On rejection the current repository and
            // provider stay unchanged. This does not turn on the remote extraction flag.
            if (repository.Provider is IPackagingTarget)
            {

                m_RemoteRepository = repository;
                m_RepositoryProvider = repository.Provider;

            }
            else { throw new ExtractionManagerException("This repository does not support remote events"); }

        }

        /// <summary>
        /// RemoteRepository Instance
        /// </summary>
        public Repository RemoteRepository { get { return m_RemoteRepository; } }

        /// <summary>
        /// Returns true if the remote extraction is turned on
        /// </summary>
        public bool RemoteExtractionEnabled { get { return m_RemoteExtractionEnabled; } }

        /// <summary>
        /// constructor to start the repository provider
        /// </summary>
        public PackagingManager()
        {
            // One context per manager. processQueue hands it to every provider, and Load sets its
            // RevisionName.
            m_context = new ExecutionContext();
            // Holds the settings manager read at construction. init replaces it when the revision's
            // settings folder holds its own settings.config.
            m_context.SettingsManager = m_Settings;
        }

        /// <summary>
        /// adds an item based on the <see cref="T:Courier.Core.ItemIdentifier"/>
        /// </summary>
        /// <param name="itemId">boject that uniquely identifies an item in the provider model</param>
        public void AddToQueue(ItemIdentifier itemId)
        {
            // The item is null here because nothing has been packaged yet.
            ItemEventArgs args = new ItemEventArgs(itemId, null);
            AddingItem.Raise(this, args);
            // The global notifier gets the same args after the instance handlers have run, so
            // either one can set Cancel before the check below.
            PackagingManagerEvents.notifyAdd(this, args, false);
            if (!args.Cancel)
            {

                // Everything added through this path is tagged ItemType.Item.
                Queue.Add(itemId, ItemType.Item);


                AddedItem.Raise(this, args);
                PackagingManagerEvents.notifyAdd(this, args, true);
            }

        }

        public void AddToQueue(ItemIdentifierCollection itemIdCollection)
        {
            // Each id goes through the single-item overload, so the adding and added events fire
            // once per item.
            foreach (ItemIdentifier id in itemIdCollection.Values)
                AddToQueue(id);
        }

        /// <summary>
        /// adds an item based on an XmlNode
        /// </summary>
        /// <param name="xd">XmlDocument containing the courier xml nodes</param>
        public void AddToQueue(XmlDocument xd)
        {
            // Loads straight into the queue. AddingItem and AddedItem are not raised, so nothing
            // can cancel these entries.
            Queue.LoadFromXml(xd);
        }

        /// <summary>
        /// adds an item based on an XmlNode
        /// </summary>
        /// <param name="xd">XmlDocument containing the courier xml nodes</param>
        public void AddToQueue(string filepath)
        {
            Queue.LoadFromXml(filepath);
        }

        /// <summary>
        /// Adds items from a <see cref="RevisionManifest"/>
        /// </summary>
        /// <param name="revision"></param>
        public void AddToQueue(RevisionManifest manifest)
        {
            foreach (Provider provider in manifest.Providers)
            {
                // IncludeAll takes every available system item of the provider and ignores the
                // provider's explicit item list.
                if (provider.IncludeAll)
                {
                    AddToQueue(ItemProviderCollection.Instance.GetProvider(provider.Id).AvailableSystemItems());
                }
                else
                {
                    AddToQueue(provider.Items);
                }
            }
        }

        public void AddAllProvidersToQueue(bool clear)
        {
            if (clear) ClearQueue();
            
            foreach (ItemProvider provider in Umbraco.Courier.Core.ProviderModel.ItemProviderCollection.Instance.GetProviders())
            {
                // Root items come from the repository provider, which may be remote, and not from
                // the item provider itself.
                AddToQueue((m_RepositoryProvider as IPackagingTarget).GetRootItems(provider.Id).ToList());
            }

        }
        /// <summary>
        /// Adds a list of <see cref="T:Courier.Core.SystemItem"/> items to the packaging queue.
        /// Typically used for adding an entire provider to the packaging queue
        /// </summary>
        /// <param name="items">List of SystemItems</param>
        private void AddToQueue(List<SystemItem> items)
        {

            // Depth-first: a parent is queued before its children. Recursion depth equals the
            // depth of the item tree.
            foreach (SystemItem item in items)
            {
                AddToQueue(item.ItemId);
                // Children are fetched from the repository provider, the same source as the root
                // items.
                if (item.HasChildren)
                    AddToQueue((m_RepositoryProvider as IPackagingTarget).GetChildren(item.ItemId).ToList());
            }
        }

        /// <summary>
        /// Adds a list of <see cref="T:Courier.Core.Collections.Manifests.Item"/> to the packaging queue.
        /// </summary>
        /// <param name="items">List of Items</param>
        private void AddToQueue(List<Collections.Manifests.Item> items)
        {
            foreach (Collections.Manifests.Item item in items)
            {
                AddToQueue(new ItemIdentifier(item.Id));
                // IncludeChildren wins over an explicit child list. item.Items is only used when
                // IncludeChildren is false.
                if (item.IncludeChildren)
                {

                    AddToQueue(ItemProviderCollection.Instance.GetProvider(item.ProviderId).AvailableSystemItems(new ItemIdentifier(item.Id)));
                }
                else if (item.Items.Count > 0)
                    AddToQueue(item.Items);
            }
        }

        /// <summary>
        /// Clears the items in the packaging queue
        /// </summary>
        public void ClearQueue()
        {
            Queue.Clear();
        }

        /// <summary>
        /// Loads a revision and sets the revision name and output directory
        /// </summary>
        /// <param name="revision">revision name or directory path</param>
        public void Load(string revisionAlias)
        {
            Load(revisionAlias, true);
        }

        /// <summary>
        /// Loads a revision and sets the revision name and output directory, optionally re-initializing the revision folder
        /// </summary>
        /// <param name="revision">revision name or directory path</param>
        public void Load(string revisionAlias, bool resetFolder)
        {
            string revisionName = revisionAlias;
            // A rooted path is used as-is and its last folder name becomes the revision name. For
            // example "C:\revs\r1" gives name "r1". A relative alias "r1" resolves to
            // revisionsPath\r1.
            if (Path.IsPathRooted(revisionAlias))
            {
                m_OutputDirectory = revisionAlias;
                revisionName = new DirectoryInfo(revisionAlias).Name;
            }
            else
                m_OutputDirectory = Path.Combine(Context.Current.MapPath(Settings.revisionsPath), revisionAlias);

            m_context.RevisionName = revisionName;

            // With resetFolder false the folder is left untouched and no new log is started.
            // PackageQueue still calls init if the folder does not exist.
            if (resetFolder) init();

        }


        /// <summary>
        /// packages all the items in the packaging queue
        /// </summary>
        public void PackageQueue()
        {

            // init only runs when the folder is missing, so an existing revision is not wiped
            // here.
            if (!Directory.Exists(m_OutputDirectory)) init();

            PackagingEventArgs e = new PackagingEventArgs();
            Packaging.Raise(this, e);
            PackagingManagerEvents.notifyPackage(this, e, false);
            // Cancelling skips processing and the Packaged notifications.
            if (!e.Cancel)
            {
                // processQueue ends by calling completeQueue, so Completing and Completed fire
                // before Packaged.
                processQueue();
                Packaged.Raise(this, e);
                PackagingManagerEvents.notifyPackage(this, e, true);
            }

        }

        /// <summary>
        /// adds a file to the checksum list
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="xd"></param>
        private void addToChecksumList(string filename, XmlDocument xd)
        {
            // The file name is relative to the revision folder. The MD5 is taken now, so the file
            // must already be written.
            string filePath = Path.Combine(this.revisionFolder(), filename);
            XmlNode node = xd.addTextNode("checksum", "");
            node.Attributes.Append(xd.addAttribute("file", filename));
            node.Attributes.Append(xd.addAttribute("MD5", IO.CheckSum(filePath)));
            // If a file name comes in twice, the first checksum node is kept.
            if (!checksumList.ContainsKey(filename))
                checksumList.Add(filename, node);
        }

        /// <summary>
        /// completes a packaging and generates a checksum
        /// </summary>
        private void completeQueue()
        {
            PackagingEventArgs e = new PackagingEventArgs();
            Completing.Raise(this, e);
            PackagingManagerEvents.notifyComplete(this, e, false);
            // When cancelled, no checksum file is written, the log stays open, and the queue keeps
            // its processed items.
            if (!e.Cancel)
            {
                // create a node for the checksums
                XmlNode checksumsNode = checksums.addTextNode("checksums", "");

                foreach (XmlNode node in checksumList.Values)
                {
                    checksumsNode.AppendChild(checksums.ImportNode(node, true));
                }

                // An XmlDocument allows only one root element. Resetting m_checksums below keeps a
                // later run from appending a second root.
                checksums.AppendChild(checksumsNode);
                // The file is saved under a temporary name first because its final name is the MD5
                // of its own contents. File.Move throws if a file with that name already exists.
                string filePath = Path.Combine(revisionFolder(), "checksums_temp.xml");
                checksums.Save(filePath);
                string newPath = Path.Combine(revisionFolder(), IO.CheckSum(filePath) + ".md5");
                if (File.Exists(newPath))
                    File.Delete(newPath);
                File.Move(filePath, newPath);

                //close the log file
                RevisionLog.CloseCurrentLog();

                m_checksums = null;
                // The next PackageQueue starts from an empty queue.
                m_packagingQueue = null;

                Completed.Raise(this, e);
                PackagingManagerEvents.notifyComplete(this, e, true);
            }

        }

        /// <summary>
        /// initializes a revision
        /// </summary>
        private void init()
        {


            // Every subfolder except settings is deleted recursively. Files directly in the output
            // folder are kept. The comparison ignores case because both paths come from the same
            // Path.Combine.
            if (Directory.Exists(m_OutputDirectory))
            {
                foreach (string dir in Directory.GetDirectories(m_OutputDirectory))
                    if (dir.ToLower() != settingsFolder().ToLower())
                        Directory.Delete(dir, true);
            }
            // CreateDirectory does nothing for folders that already exist.
            Directory.CreateDirectory(m_OutputDirectory);
            Directory.CreateDirectory(resourcesFolder());
            Directory.CreateDirectory(revisionFolder());
            Directory.CreateDirectory(settingsFolder());

            // there may be new settings.config, so reload settings manager from it and hand it to
            // the context
            m_Settings = new Umbraco.Courier.Core.Configuration.SettingsManager(Path.Combine(settingsFolder(), "settings.config"));
            if (File.Exists(m_Settings.PrimarySettingsFile))
                m_context.SettingsManager = m_Settings;

            // The log is started inside the output folder, so it must come after the folders are
            // created.
            RevisionLog.StartNewLog(m_OutputDirectory, RevisionLogType.Packaging);
            RevisionLog.Instance.AddRevisionEntry(this.GetType(), "init", "Initializing Packaging manager", LogItemEntryType.Information);
        }

        /// <summary>
        /// packages a single <see cref="Item"/> based on an <see cref="T:Courier.Core.Collections.ItemIdentifier"/>
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static Item PackageSingleItem(ItemIdentifier itemId)
        {
            // Returns null for an unknown provider. This bypasses the queue, events, repository
            // provider and the manager's context, and uses a fresh ExecutionContext.
            ItemProvider provider = ItemProviderCollection.Instance.GetProvider(itemId.ProviderId);
            if (provider == null) return null;
            provider.ExecutionContext = new ExecutionContext();
            Item item = provider.Package(itemId);
            return item;

        }

        /// <summary>
        /// package an <see cref="Item"/> and all associated <see cref="Resource"/> for that item
        /// </summary>
        /// <param name="itemId">Unique identifier for an <see cref="T:Courier.Core.Collections.ItemIdentifier"/> in the <see cref="ItemProviderCollection"/></param>
        /// <param name="provider"></param>
        /// <param name="itemType">Flags the item with an item type, typically the provider container type</param>
        private void packageItem(ItemIdentifier itemId, ItemProvider provider, ItemType itemType)
        {
            try
            {
                // Falls back to looking up the provider when the caller passes null.
                if (provider == null)
                    provider = ItemProviderCollection.Instance.GetProvider(itemId.ProviderId);

                // e carries no item until it is set just before PackagedItem fires.
                ItemEventArgs e = new ItemEventArgs(itemId, null);
                PackagingItem.Raise(this, e);
                PackagingManagerEvents.notifyPackageItem(this, e, false);
                if (!e.Cancel)
                {
                    //get the item from the target packaging repository
                    Item item = (m_RepositoryProvider as IPackagingTarget).Package(itemId);

                    // A null item is skipped: no file is written and no packaged events fire.
                    if (item != null)
                    {
                        // The repository returns a bare item. Provider and type drive the file
                        // name and the serialized content.
                        item.Provider = provider;
                        item.ItemType = itemType;

                        //queue the package finishing events (allows for more content to completed (i.e. macro - file references and properties))
                        ItemEventArgs pi = new ItemEventArgs(itemId, item);
                        PackagingItemResources.Raise(this, pi);
                        PackagingManagerEvents.notifyPackageItemResourceCollection(this, e, false);
                        // Only Cancel on pi is checked. If cancelled, the resources are neither
                        // fetched nor written, but the item file is still written.
                        if (!pi.Cancel)
                        {
                            // Removals are collected and applied after the loop, because changing
                            // item.Resources during the foreach would break its enumerator.
                            List<Resource> resourcesForRemove = new List<Resource>();
                            foreach (Resource resource in item.Resources)
                            {

                                ResourceEventArgs ri = new ResourceEventArgs(resource, itemId);
                                PackagingItemResource.Raise(this, ri);
                                if (!ri.Cancel)
                                {
                                    // Contents are fetched from the repository only when the item
                                    // did not already carry them.
                                    if (resource.ResourceContents == null || resource.ResourceContents.Length == 0)
                                        resource.ResourceContents = (m_RepositoryProvider as IPackagingTarget).GetResourceContents(item.ItemId, item.GetType(), resource);

                                    // A resource that still has no contents stays on the item but
                                    // writes no file.
                                    if (resource.ResourceContents != null && resource.ResourceContents.Length > 0)
                                        resource.Package(resourcesFolder(), resource.ResourceContents);

                                    PackagedItemResource.Raise(this, ri);
                                }
                                else
                                {
                                    // Cancelled resources are removed from the item so they are
                                    // not serialized.
                                    resourcesForRemove.Add(resource);
                                }

                            }

                            foreach (Resource res in resourcesForRemove)
                                item.Resources.Remove(res);

                            PackagingManagerEvents.notifyPackageItemResourceCollection(this, e, true);

                        }

                        // create the file name for the courier item file
                        string itemFilePath = Path.Combine(this.revisionFolder(), IO.PackagingFileName(item, provider));

                        // Stripping happens after the resource files are written, so the contents
                        // survive on disk and only the item file loses them.
                        if (Settings.stripResourcesFromCourierFiles)
                        {
                            foreach (Resource res in item.Resources)
                            {
                                res.ResourceContents = null;
                            }
                        }

                        // serialize the item    
                        Serializer.SerializeToFile(item, item.GetType(), itemFilePath);


                        //add item dependencies to the queue - we need to add them here as some may be returned as 
                        //a result of packaging the item.
                        Queue.AddDependencyRange(item.Dependencies, 0, 0);

                        // The args now carry the packaged item for the after-events.
                        e.Item = item;
                        PackagedItem.Raise(this, e);
                        PackagingManagerEvents.notifyPackageItem(this, e, true);
                    }
                }
            }
            catch (Exception ex)
            {
                
                // Any failure, including one thrown by an event handler, is wrapped with the item
                // id and provider. The provider can still be null here.
                throw new PackageException(itemId, provider, ex);
            }

        }

        /// <summary>
        /// processes the queue items by packaging the items and writing the packaged item to the checksum list
        /// </summary>
        private void processQueue()
        {
            // Providers are taken in index order on every pass. All of them share the manager's
            // context.
            foreach (ItemProvider provider in ItemProviderCollection.Instance.GetProvidersByIndex())
            {
                provider.ExecutionContext = m_context;
                // create a folder for this provider
                string folderPath = Path.Combine(revisionFolder(), provider.ExtractionDirectory);

                // get the items for this provider
                List<QueuedItemIdentifier> providerQueue = Queue.ItemsForProcessing(provider.Id);

                // A provider's folder is only created when it has queued items.
                if (providerQueue.Count > 0)
                {
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);

                    foreach (QueuedItemIdentifier queuedItem in Queue.ItemsForProcessing(provider.Id))
                    {
                        ItemIdentifier itemId = new ItemIdentifier(queuedItem.Id, queuedItem.ProviderId);
                        packageItem(itemId, provider, queuedItem.ItemType);
                        // Marked only after packageItem returns. If it throws, the item stays
                        // unprocessed and completion never runs.
                        queuedItem.Processed = true;
                    }
                }
            }

            // Dependencies queued while packaging trigger another pass. Each pass adds a stack
            // frame, and completion runs once, in the last pass.
            if (!Queue.Completed())
                processQueue();
            else
                completeQueue();

        }

        /// <summary>
        /// folder containing all the resources
        /// </summary>
        /// <returns></returns>
        public string resourcesFolder()
        {
            // These paths are recomputed from m_OutputDirectory on every call, so they follow
            // Load.
            return Path.Combine(m_OutputDirectory, Settings.ResourcesFolderName);
        }

        /// <summary>
        /// folder containing the revision manifest
        /// </summary>
        /// <returns></returns>
        public string revisionFolder()
        {
            return Path.Combine(m_OutputDirectory, Settings.RevisionFolderName);
        }

        /// <summary>
        /// folder containing the revision settings
        /// </summary>
        /// <returns></returns>
        public string settingsFolder()
        {
            return Path.Combine(m_OutputDirectory, Settings.SettingsFolderName);
        }


        /// <summary>
        /// folder containing extracted virtual items 
        /// </summary>
        /// <returns></returns>
        public string virtualResourcesFolder()
        {
            return Path.Combine(m_OutputDirectory, Settings.VirtualResourcesFolderName);
        }

        /// <summary>
        /// Connects to the remote Courier 2.5  extraction service and authenticates the remote repository
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool ConnectToRemoteExtractor(out string errorMsg)
        {

            // Requires SetRepository or EnableRemoteExtraction first, because RemoteRepository is
            // null until then.
            m_RepositoryProvider.LoadSettings(RemoteRepository.SettingsXml);

            // errorMsg comes from the provider's Connect.
            if (!m_RepositoryProvider.Connect(out errorMsg))
                return false;

            return true;

        }

        /// <summary>
        /// Enables Courier to use a remote extraction service for packaging item and resources
        /// </summary>
        /// <param name="repository">Remote repository to extract from</param>
        public void EnableRemoteExtraction(Repository repository)
        {

            // Only extraction targets are accepted. Packaging later casts this same provider to
            // IPackagingTarget, so it needs both interfaces.
            if (repository.Provider is IExtractionTarget)
            {
                m_RemoteExtractionEnabled = true;
                m_RemoteRepository = repository;
                m_RepositoryProvider = repository.Provider;
            }
            else { throw new ExtractionManagerException("This repository does not support remote extraction"); }


        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only the queue is cleared. Folders, log and repository settings are left as they
            // are.
            ClearQueue();
        }

        #endregion
    }
}
