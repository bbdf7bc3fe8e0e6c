/*
 * Extracts a stored revision into a repository target. It loads the revision from a directory,
 * builds a dependency-ordered graph of its items, writes items and their resource files through
 * the repository provider, then post-processes items that ask for a second pass. Load must be
 * called first: it unloads earlier state, sets the extraction directory and revision, reloads
 * settings from that directory and starts a new revision log. ExtractRevisions then opens a
 * provider session, works through the graph batch by batch, runs each provider's completion hooks
 * and post-processing, and commits or rolls back. The graph, matches and conflicts build
 * themselves from the loaded revision on first read, and events let listeners observe or cancel
 * each stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Persistence;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Notifier;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Events;
using Umbraco.Courier.Core.ExtensionMethods;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Licensing;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Marked obsolete so callers get a compiler warning pointing them to RevisionExtraction; the
    /// class still works as shown below.
    /// </summary>
    [Obsolete("Use Core.Extraction.RevisionExtraction instead")]
    public class ExtractionManager : LicenseBaseClass, IDisposable
    {

        #region private membervariables
        /// <summary>
        /// Lock object handed to the cache so that concurrent requests build the cached graph only
        /// once.
        /// </summary>
        private object _syncLock = new object();
        /// <summary>
        /// Cache key for the graph. BuildGraph replaces it with a key derived from the directory,
        /// and Unload and Dispose clear whatever key was set last.
        /// </summary>
        private string graphKey = "courier_extraction_graph";
        /// <summary>
        /// Absolute path of the loaded revision; all path helpers combine their folder names with
        /// it, so they give folders relative to the working directory until Load sets it.
        /// </summary>
        private string m_ExtractionDirectory = "";
        private QueueItemGraph m_ExtractionGraph = null;
        private Revision m_Revision = null;
        private ResourceMatchCollection m_ResourceMatches;
        /// <summary>
        /// Starts as the global settings; init replaces it with the settings.config found in the
        /// revision's own settings folder.
        /// </summary>
        private SettingsManager m_Settings = Context.Current.Settings;
        private ItemConflictCollection m_RevisionConflicts;
        private ItemMatchCollection m_RevisionMatches;
        private ExecutionContext m_context;
        private Repository m_RemoteRepository = null;
        /// <summary>
        /// Target that receives extracted items and resources. Every extraction call casts it to
        /// IExtractionTarget, so the default provider must implement that interface unless
        /// EnableRemoteExtraction has swapped in one that does.
        /// </summary>
        private RepositoryProvider m_RepositoryProvider = RepositoryProviderCollection.Instance.Default;
        private bool m_RemoteExtractionEnabled = false;
        #endregion

        #region public properties
        /// <summary>
        /// Set just before each item is written, so that a failure in ExtractRevisions can name the
        /// item that was being processed.
        /// </summary>
        public Item CurrentExtractionItem { get; set; }
        public Item CurrentPostProcessingItem { get; set; }
        /// <summary>
        /// Counts items handed to the target, whatever status they came back with; reset by Load
        /// and Unload.
        /// </summary>
        public int ExtractedItems { get; set; }
        public string ExtractionDirectory
        {
            get
            {
                return m_ExtractionDirectory;
            }
        }
        /// <summary>
        /// Built on first read, so any code that touches the graph before Load has set a directory
        /// gets the exception from BuildGraph.
        /// </summary>
        public QueueItemGraph ExtractionGraph
        {
            get
            {
                if (m_ExtractionGraph == null)
                    BuildGraph();

                return m_ExtractionGraph;
            }
            set
            {
                m_ExtractionGraph = value;
            }
        }
        private static ExtractionManager _Instance
        {
            get
            {
                return Singleton<ExtractionManager>.Instance;
            }
        }
        public bool IsExtracting { get; set; }
        public bool IsLoaded { get; set; }
        public bool OverwriteExistingDependencies { get; set; }
        public bool OverwriteExistingitems { get; set; }
        public bool OverwriteExistingResources { get; set; }
        /// <summary>
        /// Computed on first read by asking the revision to match its resources against the server;
        /// assigning null makes the next read recompute it.
        /// </summary>
        public ResourceMatchCollection ResourceMatches
        {
            get
            {
                if (m_ResourceMatches == null)
                    MatchResourcesWithServer();
                return m_ResourceMatches;
            }
            set
            {
                m_ResourceMatches = value;
            }
        }
        public Revision Revision
        {
            get
            {
                return m_Revision;
            }
        }
        /// <summary>
        /// Reading this runs the full chain on first use: CompareRevisonWithServer(true) reads
        /// RevisionMatches, which matches the revision with the server, and ExtractionGraph, which
        /// may build the graph.
        /// </summary>
        public ItemConflictCollection RevisionConflicts
        {
            get
            {
                if (m_RevisionConflicts == null)
                    CompareRevisonWithServer(true);

                return m_RevisionConflicts;
            }
            set
            {
                m_RevisionConflicts = value;
            }
        }
        /// <summary>
        /// Keys of this collection are item unique keys; CompareRevisonWithServer only looks at
        /// keys that contain an underscore.
        /// </summary>
        public ItemMatchCollection RevisionMatches
        {
            get
            {
                if (m_RevisionMatches == null)
                    MatchRevisonWithServer();
                return m_RevisionMatches;
            }
            set
            {
                m_RevisionMatches = value;
            }
        }
        public SettingsManager SettingsManager
        {
            get
            {
                return m_Settings;
            }
        }
        public Repository RemoteRepository
        {
            get
            {
                return m_RemoteRepository;
            }
        }
        public bool RemoteExtractionEnabled
        {
            get
            {
                return m_RemoteExtractionEnabled;
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Stage events carry a Cancel flag; a handler of Extracting or PostProcessing that sets it
        /// skips the whole stage.
        /// </summary>
        public event EventHandler<ExtractionEventArgs> Extracted;
        public event EventHandler<ExtractionEventArgs> Extracting;
        public event EventHandler<ExtractionEventArgs> PostProcessed;
        public event EventHandler<ExtractionEventArgs> PostProcessing;

        /// <summary>
        /// Item events also carry Cancel, which skips the single item's work but not the graph
        /// bookkeeping done after it.
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractedItem;
        public event EventHandler<ItemEventArgs> ExtractingItem;
        public event EventHandler<ItemEventArgs> ExtractedItemResources;
        public event EventHandler<ItemEventArgs> ExtractingItemResources;
        public event EventHandler<ItemEventArgs> PostProcessedItem;
        public event EventHandler<ItemEventArgs> PostProcessingItem;
        #endregion

        #region constructors
        /// <summary>
        /// The execution context is created once and keeps this instance's settings; init later
        /// points it at the revision's settings and name.
        /// </summary>
        public ExtractionManager()
        {
            m_context = new ExecutionContext();
            m_context.SettingsManager = m_Settings;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Loads the revision from the directory if none is set yet, then builds the graph. Under
        /// an HTTP context the graph is cached for ten minutes per directory, because deserializing
        /// every item is expensive.
        /// </summary>
        public void BuildGraph()
        {
            RevisionLog.Instance.StartRevisionProcess("BuildGraph");
            // Guards against running before Load; the message cannot name a directory because the
            // check is for an empty one.
            if (string.IsNullOrEmpty(this.m_ExtractionDirectory))
                throw new Exception("Directory '" + this.m_ExtractionDirectory + "' not found");

            if (this.m_Revision == null)
            {
                RevisionStorage provider = new RevisionStorage();
                this.m_Revision = provider.GetFromDirectory("Revision", this.m_ExtractionDirectory);
                provider.Dispose();
            }

            //if this extraction is in a web context..
            //cache the graph (contains all loaded items and is expensive to build)
            if (Context.Current.HasHttpContext)
            {
                // The key includes the lower-cased directory, so two revisions get separate cache
                // entries while the same path in different casing shares one.
                graphKey = "courier_" + this.m_ExtractionDirectory.ToLower() + "_graph";
                this.m_ExtractionGraph = Services.Caching.GetCacheItem<QueueItemGraph>(
                    graphKey,
                    _syncLock,
                    TimeSpan.FromMinutes(10),
                    () => { return buildGraph(); }
                    );
            }
            else // if not..just build the graph and dont worry about the rest.
                this.m_ExtractionGraph = buildGraph();

            RevisionLog.Instance.EndRevisionProcess("BuildGraph");
        }
        /// <summary>
        /// Builds the conflict list either for every item in the graph or, when onlyCompareChanges
        /// is true, only for items named in the revision's server matches. For each item it asks
        /// the item's provider to compare the item, its dependencies and its resources.
        /// </summary>
        public void CompareRevisonWithServer(bool onlyCompareChanges)
        {
            //Will only check the changes in the revision file..e.g. New,Updated and Deleted items, and compare them in full detail with whats on the serverside.
            List<Item> compareItems = new List<Item>();

            ItemConflictCollection conflictCollection = new ItemConflictCollection();

            // Full comparison deserializes and compares every item, so it costs as much as the
            // graph holds.
            if (!onlyCompareChanges)
                compareItems = ExtractionGraph.AllItems();
            else
            {
                foreach (KeyValuePair<string, ItemMatch> item in RevisionMatches)
                {
                    // Only keys with an underscore are parsed as item identifiers; other keys are
                    // skipped without error.
                    if (!string.IsNullOrEmpty(item.Key) && item.Key.Contains("_"))
                    {
                        ItemIdentifier identifier = new ItemIdentifier(item.Key);

                        QueueItemGraph.LoadedItem loadedItem = this.ExtractionGraph.GetItem(identifier);

                        // Keys that parse but are not in the graph give a LoadedItem with no Item
                        // and are left out.
                        if (loadedItem.Item != null)
                            compareItems.Add(loadedItem.Item);
                    }
                }
            }

            foreach (Item item in compareItems)
            {
                //check for Conflicts
                ItemProvider provider = ItemProviderCollection.Instance.GetProvider(item.ItemId.ProviderId);

                ItemConflictCollection itemCompareCollection = new ItemConflictCollection();
                // The three comparisons are merged into one collection keyed by unique item key,
                // so one item's results can land under several keys.
                itemCompareCollection.AddRange(provider.Compare(item));
                itemCompareCollection.AddRange(provider.CompareDependencies(item));
                itemCompareCollection.AddRange(provider.CompareResources(item));

                bool conflict = false;

                if (itemCompareCollection != null)
                {
                    // Only conflicts recorded under the compared item's own key are kept; an item
                    // with an empty list there counts as having no conflict.
                    if (itemCompareCollection.ContainsKey(item.ItemId.uniqueKey()))
                    {
                        List<ItemConflict> list = itemCompareCollection[item.ItemId.uniqueKey()];
                        if (list.Count > 0)
                        {
                            conflictCollection.Add(item.ItemId, list);
                            conflict = true;
                        }
                    }
                }
            }


            // Replaces any previous result, so a re-run reflects the current server state.
            this.m_RevisionConflicts = conflictCollection;
        }
        /// <summary>
        /// Resources with the BeforeExtraction order are all sent before any item is written.
        /// AfterExtraction resources are sent per item during ExtractRevisions, so passing true for
        /// extractRevisions alone still moves those.
        /// </summary>
        public void ExtractAll(Boolean extractResources, Boolean extractRevisions)
        {
            if (extractResources)
                ExtractResources(ResourceExtractionOrder.BeforeExtraction);

            if (extractRevisions)
                ExtractRevisions();
        }
        /// <summary>
        /// Sends one item's resource files to the target in a single batch, but only when the
        /// item's provider uses the given extraction order. Resources whose files are missing are
        /// logged as warnings and left out of the batch.
        /// </summary>
        public void ExtractItemResources(Item item, ResourceExtractionOrder order)
        {
            RevisionLog.Instance.StartItemProcess(item.ItemId, "resources");
            ItemStatus status = item.Status;
            ItemEventArgs args = new ItemEventArgs(item.ItemId, item);
            ExtractingItemResources.Raise(this, args);

            ExtractionManagerEvents.notifyExtractItemResources(this, args, false);

            if (!args.Cancel)
            {
                // A provider set to AfterExtraction gets nothing here when called with
                // BeforeExtraction. The completion events below still fire, because only
                // cancellation skips them.
                if (item.Provider.ResorceExtractionOrder == order)
                {
                    List<ResourceTransfer> transferBatch = new List<ResourceTransfer>();
                    foreach (Resource resource in item.Resources)
                    {
                        // Leading tildes are trimmed so that the ignore check sees a path such as
                        // "/css/site.css" rather than "~/css/site.css".
                        string relativePath = resource.ExtractToPath.TrimStart('~');

                        // This is important to not to transfer any unnecessary files on the page level and cause additional request delays
                        if (!Umbraco.Courier.Core.Helpers.IO.IgnoreFile(relativePath))
                        {
                            string resourcePath = this.resourcesFolder();
                            // Virtual resources are read from their own folder in the revision
                            // rather than the normal resources folder.
                            if (resource.VirtualResource)
                                resourcePath = this.virtualResourcesFolder();

                            // The bytes are kept on the resource itself, so the transfer object
                            // sent below carries the file contents.
                            resource.ResourceContents = resource.ToByteArray(resourcePath);

                            // Resource has contents to transfer
                            if (resource.ResourceContents != null)
                            {
                                ResourceTransfer rt = new ResourceTransfer();
                                rt.Resource = resource;
                                rt.OverWrite = OverwriteExistingResources;
                                rt.SetItemType(item.GetType());
                                rt.ItemID = item.ItemId;
                                RevisionLog.Instance.AddItemEntry(item, this.GetType(), "resources", "Adding  " + resource.Name + " to resource transfer list", LogItemEntryType.Information);
                                transferBatch.Add(rt);
                            }
                            else
                            {
                                RevisionLog.Instance.AddItemEntry(item, this.GetType(), "resources", "" + resource.Name + " Was not found", LogItemEntryType.Warning);
                            }
                        }
                    }
                    // An empty batch makes no call to the target, so items without resources cost
                    // no round trip.
                    if (transferBatch.Count > 0)
                    {
                        RevisionLog.Instance.AddItemEntry(item, this.GetType(), "resources", "Transfering " + transferBatch.Count.ToString() + " files in one batch on the event: " + order.ToString(), LogItemEntryType.Success);
                        ((IExtractionTarget)m_RepositoryProvider).TransferResources(transferBatch.ToArray());
                    }
                }

                ExtractedItemResources.Raise(this, args);
                ExtractionManagerEvents.notifyExtractItemResources(this, args, true);
            }
            RevisionLog.Instance.EndItemProcess(item.ItemId, "resources");
        }
        public void ExtractItemResources(Item item)
        {
            ExtractItemResources(item, ResourceExtractionOrder.BeforeExtraction);
        }
        /// <summary>
        /// Runs the per-item resource step for every item in the graph, in the order AllItems
        /// returns them, building the graph first if needed.
        /// </summary>
        public void ExtractResources(ResourceExtractionOrder order)
        {
            if (this.ExtractionGraph == null)
                this.BuildGraph();

            List<Item> allItems = this.ExtractionGraph.AllItems();

            foreach (Item item in allItems)
                this.ExtractItemResources(item, order);
        }
        public void ExtractResources()
        {
            ExtractResources(ResourceExtractionOrder.BeforeExtraction);
        }
        /// <summary>
        /// Main entry point. It raises the Extracting stage, opens a target session, writes all
        /// items, runs provider completion and post-processing, and commits. Any exception rolls
        /// the session back and is rethrown as ExtractionManagerException naming the current item.
        /// </summary>
        public void ExtractRevisions()
        {
            ExtractionEventArgs args = new ExtractionEventArgs();
            Extracting.Raise(this, args);

            ExtractionManagerEvents.notifyExtract(this, args, false);

            // A cancelled extraction returns without opening a session, so neither the commit nor
            // the rollback path runs.
            if (!args.Cancel)
            {
                ((IExtractionTarget)m_RepositoryProvider).OpenSession(string.Empty);
                // Load checks this flag and refuses to swap the revision while extraction is
                // running.
                this.IsExtracting = true;

                if (ExtractionGraph == null)
                    BuildGraph();

                try
                {
                    RevisionLog.Instance.StartRevisionProcess("ExtractRevisions");
                    // Writes items batch by batch until the graph reports completion; see
                    // extractReadyRevisionBatch.
                    this.extractReadyRevisionBatch();
                    RevisionLog.Instance.EndRevisionProcess("ExtractRevisions");
                    Extracted.Raise(this, args);
                    ExtractionManagerEvents.notifyExtract(this, args, true);
                    // Cleared before post-processing, so Load is no longer blocked during the
                    // post-processing and commit steps.
                    this.IsExtracting = false;
                    // Provider completion hooks run after every item is written and before
                    // post-processing starts, inside the same session.
                    CompleteExtractionQueue();
                    PostProcessAll();
                    ((IExtractionTarget)m_RepositoryProvider).Commit(string.Empty);
                }
                catch (Exception ex)
                {
                    ((IExtractionTarget)m_RepositoryProvider).Rollback(string.Empty);
                    ((IExtractionTarget)m_RepositoryProvider).CloseSession(string.Empty);

                    this.IsExtracting = false;
                    string stacktrace = String.Format("There was a problem with extracting database information for the item: Name:{0} | Id:{1} | Provider:{2}. Stacktrace: {3}",
                        CurrentExtractionItem != null ? (object)CurrentExtractionItem.Name : null,
                        CurrentExtractionItem != null ? (object)CurrentExtractionItem.ItemId.Id : null,
                        CurrentExtractionItem != null ? (object)CurrentExtractionItem.Provider.Name : null,
                        ex.ToString());

                    // The log is closed here because the throw below skips CompleteDeployment,
                    // which would otherwise close it.
                    RevisionLog.CloseCurrentLog();

                    // Name, id and provider are taken from CurrentExtractionItem and appear as
                    // empty values when the failure happened before any item started.
                    throw new ExtractionManagerException(String.Format("There was a problem with extracting database information for the item: Name:{0} | Id:{1} | Provider:{2}",
                        CurrentExtractionItem != null ? (object)CurrentExtractionItem.Name : null,
                        CurrentExtractionItem != null ? (object)CurrentExtractionItem.ItemId.Id : null,
                        CurrentExtractionItem != null ? (object)CurrentExtractionItem.Provider.Name : null),
                        ex);
                }

                ((IExtractionTarget)m_RepositoryProvider).CloseSession(string.Empty);
                // On success the session is closed after the commit, and then CompleteDeployment
                // closes the revision log.
                CompleteDatabaseTransaction();
                CompleteDeployment();
            }
        }
        /// <summary>
        /// Calls CompleteExtraction once for each provider that has items in the graph, letting
        /// providers finish work they deferred while items were written one by one.
        /// </summary>
        public void CompleteExtractionQueue()
        {
            foreach (ItemProvider provider in ExtractionGraph.AllProviders())
            {
                provider.CompleteExtraction();
            }
        }
        /// <summary>
        /// Same as CompleteExtractionQueue, but for each provider's post-processing completion
        /// hook.
        /// </summary>
        public void CompletePostProcessingQueue()
        {
            foreach (ItemProvider provider in ExtractionGraph.AllProviders())
            {
                provider.CompletePostProcessing();
            }
        }
        public void CompleteDatabaseTransaction()
        {
        }
        public void CompleteDeployment()
        {
            RevisionLog.CloseCurrentLog();
        }
        /// <summary>
        /// Loads a revision by folder. A value containing a backslash is taken as a full path. Any
        /// other value is treated as a folder name under the configured revisions path, so "rev1"
        /// maps to revisionsPath + "/rev1".
        /// </summary>
        public void Load(string directory)
        {
            if (IsExtracting)
                throw new Exception("The extraction engine is currently running, so you cannot load a revision");

            // Unload clears the cached graph, settings, matches and persistence session, so
            // nothing from an earlier revision leaks into this one.
            this.Unload();

            if (directory.Contains('\\'))
                this.m_ExtractionDirectory = directory;
            else
                this.m_ExtractionDirectory = Context.Current.MapPath(Settings.revisionsPath + "/" + directory);

            RevisionStorage provider = new RevisionStorage();
            // Reads the revision entry named "_revision" from the folder; init then depends on
            // m_Revision being set.
            this.m_Revision = provider.GetFromDirectory("_revision", this.m_ExtractionDirectory);
            provider.Dispose();

            this.init();
        }
        /// <summary>
        /// Same as Load(string) but uses an already opened revision and its own directory, skipping
        /// the read from storage.
        /// </summary>
        public void Load(Revision revision)
        {
            if (IsExtracting)
                throw new Exception("The extraction engine is currently running, so you cannot load a revision");

            this.Unload();

            this.m_ExtractionDirectory = revision.Directory;
            this.m_Revision = revision;
            this.init();
        }
        /// <summary>
        /// Stores the result directly; the ResourceMatches getter calls this only while the cached
        /// value is null.
        /// </summary>
        public void MatchResourcesWithServer()
        {
            m_ResourceMatches = Revision.MatchResourcesWithServer();
        }
        public void MatchRevisonWithServer()
        {
            m_RevisionMatches = Revision.MatchWithServer();
        }
        /// <summary>
        /// Makes one pass over the items the graph reports as ready for post-processing. Skipped
        /// items have their flag cleared, and the rest are handed to the target. Provider
        /// completion hooks run afterwards, unless PostProcessing was cancelled.
        /// </summary>
        public void PostProcessAll()
        {
            ExtractionEventArgs args = new ExtractionEventArgs();
            PostProcessing.Raise(this, args);

            ExtractionManagerEvents.notifyPostProcess(this, args, false);

            if (!args.Cancel)
            {
                RevisionLog.Instance.StartRevisionProcess("PostProcessRevisions");
                // Unlike extraction, this is a single pass. Items whose post-processing returns
                // NeedPostProcessing stay marked, but they are not visited again within this call.
                List<QueueItemGraph.LoadedItem> itemsReady = ExtractionGraph.ItemsReadyForPostProcessing();

                if (itemsReady.Count > 0)
                {
                    foreach (QueueItemGraph.LoadedItem item in itemsReady)
                    {
                        if (item.Skip)
                        {
                            RevisionLog.Instance.AddItemEntry(item.Item, this.GetType(), "PostProcessing", "Post processing skipped", LogItemEntryType.Information);
                            ExtractionGraph.MarkForPostProcessing(item.Item.ItemId, false);
                        }
                        else
                            PostProcessItem(item.Item, item.IsDependency);
                    }
                }

                RevisionLog.Instance.EndRevisionProcess("PostProcessRevisions");
                CompletePostProcessingQueue();
                PostProcessed.Raise(this, args);

                ExtractionManagerEvents.notifyPostProcess(this, args, true);
            }
        }
        /// <summary>
        /// Asks the target to post-process one item, using the dependency overwrite flag for
        /// dependencies and the item flag otherwise. The returned status updates the item and
        /// decides whether it stays marked for post-processing.
        /// </summary>
        protected void PostProcessItem(Item item, Boolean isDependency)
        {
            RepositoryActionResponse status = new RepositoryActionResponse();
            status.ItemStatus = item.Status;

            ItemEventArgs args = new ItemEventArgs(item.ItemId, item);
            PostProcessingItem.Raise(this, args);
            ExtractionManagerEvents.notifyPostProcessItem(this, args, false);

            if (!args.Cancel)
            {
                RevisionLog.Instance.StartItemProcess(item.ItemId, "PostProcessing");
                Boolean overwrite = this.OverwriteExistingitems;
                if (isDependency)
                    overwrite = this.OverwriteExistingDependencies;

                CurrentPostProcessingItem = item;

                status = ((IExtractionTarget)m_RepositoryProvider).PostProcess(item, overwrite);
                item.Status = status.ItemStatus;

                CurrentPostProcessingItem = item;
                // Any status other than Extracted is logged as a warning, including
                // NeedPostProcessing.
                if (item.Status != ItemStatus.Extracted)
                    RevisionLog.Instance.AddItemEntry(item, this.GetType(), "PostProcessing", "Postprocessing returned the status: " + item.Status.ToString(), LogItemEntryType.Warning);
                else
                    RevisionLog.Instance.AddItemEntry(item, this.GetType(), "PostProcessing", "Postprocessing complete", LogItemEntryType.Success);

                // Only NeedPostProcessing keeps the item marked; Error and every other status
                // clear the mark.
                if (item.Status == ItemStatus.NeedPostProcessing)
                    ExtractionGraph.MarkForPostProcessing(item.ItemId, true);
                else
                    ExtractionGraph.MarkForPostProcessing(item.ItemId, false);

                PostProcessedItem.Raise(this, args);
                ExtractionManagerEvents.notifyPostProcessItem(this, args, true);
                RevisionLog.Instance.EndItemProcess(item.ItemId, "PostProcessing");
            }
        }
        /// <summary>
        /// Resets the manager to an unloaded state and releases shared services. After this,
        /// settings are null until init runs again, so the path helpers and settings reads depend
        /// on a later Load.
        /// </summary>
        public void Unload()
        {
            // The cached graph is only cleared under an HTTP context, matching the condition under
            // which BuildGraph cached it.
            if (Context.Current.HasHttpContext)
                Services.Caching.ClearCacheItem(graphKey);

            this.IsLoaded = false;
            this.ExtractedItems = 0;
            this.RevisionConflicts = null;
            this.RevisionMatches = null;
            this.CurrentExtractionItem = null;
            this.m_Settings = null;
            this.m_ExtractionDirectory = string.Empty;
            this.m_Revision = null;
            this.m_ExtractionGraph = null;
            this.m_RevisionConflicts = null;
            this.m_RevisionMatches = null;
            this.IsExtracting = false;

            // Also unloads the global event manager and closes the global persistence session,
            // which affects any other user of those singletons.
            EventManager.Instance.Unload();
            PersistenceManager.Instance.CloseSession();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Deserializes revision items into a new graph, visiting providers in index order and
        /// skipping internal files and items that fail to deserialize. Compile is called once after
        /// all items are loaded, so dependencies between items can be resolved.
        /// </summary>
        private QueueItemGraph buildGraph()
        {
            QueueItemGraph graph = new QueueItemGraph();

            List<ItemProvider> providers = ItemProviderCollection.Instance.GetProvidersByIndex();
            foreach (ItemProvider provider in providers)
            {
                // Filters the whole revision collection once per provider, so each item is loaded
                // under the provider that owns it.
                KeyValuePair<string, RevisionItem>[] items = this.m_Revision.RevisionCollection.Where(x => !x.Value.InternalFile && x.Value.ItemId.ProviderId == provider.Id).ToArray();
                RevisionLog.Instance.AddRevisionEntry(this.GetType(), "BuildGraph", "Adding " + items.Count().ToString() + " Items from provider: " + provider.Name, LogItemEntryType.Information);
                foreach (var i in items)
                {
                    Item item = i.Value.Deserialize();

                    if (item != null)
                        graph.Load(item);
                }
            }

            graph.Compile();

            return graph;
        }
        /// <summary>
        /// Takes every item the graph currently reports as ready and either extracts it or, when it
        /// is marked Skip, just marks it processed. It then calls itself again until the graph says
        /// it is complete. Each recursive call handles the items that became ready once earlier
        /// ones were processed.
        /// </summary>
        private void extractReadyRevisionBatch()
        {
            List<QueueItemGraph.LoadedItem> itemBatch = ExtractionGraph.ItemsReadyForProcessing();
            foreach (QueueItemGraph.LoadedItem item in itemBatch)
            {
                if (item.Skip)
                    ExtractionGraph.MarkAsProcessed(item.Item.ItemId);
                else
                    ExtractItemRevision(item.Item, item.IsDependency);
            }

            if (!ExtractionGraph.Completed())
                extractReadyRevisionBatch();
        }
        /// <summary>
        /// Writes one item to the target and records the outcome in the graph. The overwrite flag
        /// is chosen from the item's own ItemType, not from isDependency. AfterExtraction resources
        /// are sent right after the item.
        /// </summary>
        protected void ExtractItemRevision(Item item, Boolean isDependency)
        {
            RevisionLog.Instance.StartItemProcess(item.ItemId, "extraction");
            RepositoryActionResponse status = new RepositoryActionResponse();

            status.ItemStatus = item.Status;
            ItemEventArgs args = new ItemEventArgs(item.ItemId, item);
            ExtractingItem.Raise(this, args);

            // A cancelled item is not written, but it is still marked processed below, so
            // extraction moves on rather than waiting on it.
            if (!args.Cancel)
            {
                Boolean overwrite = OverwriteExistingitems;

                if (item.ItemType == ItemType.Dependency)
                    overwrite = OverwriteExistingDependencies;

                CurrentExtractionItem = item;
                status = ((IExtractionTarget)m_RepositoryProvider).ExtractItem(item, overwrite);

                if (status.ItemStatus == ItemStatus.Extracted)
                    RevisionLog.Instance.AddItemEntry(item, this.GetType(), "extraction", "Item extraction completed", LogItemEntryType.Success);
                else
                    RevisionLog.Instance.AddItemEntry(item, this.GetType(), "extraction", "Item extraction did not complete, status returned: " + item.Status.ToString(), LogItemEntryType.Warning);

                // AfterExtraction resources go out once the item exists on the target, in the same
                // session as the item.
                if (item.Provider.ResorceExtractionOrder == ResourceExtractionOrder.AfterExtraction)
                    ExtractItemResources(item, ResourceExtractionOrder.AfterExtraction);

                ExtractedItems++;
                item.Status = status.ItemStatus;
                CurrentExtractionItem = item;
                ExtractedItem.Raise(this, args);
            }

            ExtractionGraph.MarkAsProcessed(item.ItemId);

            // An item is flagged for post-processing when the target asks for it or the item
            // requests it, unless its status is Error. Example: a cancelled item with PostProcess
            // true and status Extracted is still flagged, because status keeps the item's original
            // status.
            Boolean postProcessing = (status.ItemStatus == ItemStatus.NeedPostProcessing || item.PostProcess) && !(item.Status == ItemStatus.Error);
            if (postProcessing)
                RevisionLog.Instance.AddItemEntry(item, this.GetType(), "extraction", "Item needs post processing", LogItemEntryType.Information);

            // Always sets the mark explicitly, so a false result clears any earlier flag for this
            // item.
            ExtractionGraph.MarkForPostProcessing(item.ItemId, postProcessing);
            RevisionLog.Instance.EndItemProcess(item.ItemId, "extraction");
        }
        /// <summary>
        /// Finishes a Load: resets counters and flags, loads settings.config from the revision's
        /// settings folder, records the revision name in the execution context, starts a new
        /// extraction log and initializes persistence. m_Revision must be set before this runs.
        /// </summary>
        private void init()
        {
            IsLoaded = true;
            ExtractedItems = 0;
            CurrentExtractionItem = null;
            IsExtracting = false;

            m_Settings = new SettingsManager(Path.Combine(settingsFolder(), "settings.config"));
            m_context.SettingsManager = m_Settings;
            m_context.RevisionName = m_Revision.Name;
            RevisionLog.StartNewLog(m_Revision, RevisionLogType.Extraction);
            RevisionLog.Instance.AddRevisionEntry(this.GetType(), "init", "Initializing Extraction manager", LogItemEntryType.Information);

            PersistenceManager.Instance.Initialize();
        }
        #endregion

        #region public path helpers
        public string resourcesFolder()
        {
            return Path.Combine(m_ExtractionDirectory, Settings.ResourcesFolderName);
        }
        public string revisionFolder()
        {
            return Path.Combine(m_ExtractionDirectory, Settings.RevisionFolderName);
        }
        public string settingsFolder()
        {
            return Path.Combine(m_ExtractionDirectory, Settings.SettingsFolderName);
        }
        public string virtualResourcesFolder()
        {
            return Path.Combine(m_ExtractionDirectory, Settings.VirtualResourcesFolderName);
        }
        #endregion

        #region remote extraction
        /// <summary>
        /// Applies the remote repository's settings to the current provider and tries to connect,
        /// returning the provider's error message on failure. EnableRemoteExtraction must be called
        /// first, because RemoteRepository is null until then.
        /// </summary>
        public bool ConnectToRemoteExtractor(out string errorMsg)
        {
            this.m_RepositoryProvider.LoadSettings(this.RemoteRepository.SettingsXml);
            if (!this.m_RepositoryProvider.Connect(out errorMsg))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Switches every later extraction, resource transfer and post-processing call to the
        /// repository's provider. Repositories whose provider cannot act as an extraction target
        /// are rejected with an exception, and the current target is left unchanged.
        /// </summary>
        public void EnableRemoteExtraction(Repository repository)
        {
            if (repository.Provider is IExtractionTarget)
            {
                m_RemoteExtractionEnabled = true;
                m_RemoteRepository = repository;
                m_RepositoryProvider = repository.Provider;
            }
            else
            {
                throw new ExtractionManagerException("This repository does not support remote extraction");
            }
        }
        /// <summary>
        /// Builds a repository definition for the webservice provider from the given values, parses
        /// it into an XML node and enables remote extraction through it.
        /// </summary>
        private void _EnableRemoteExtraction(string url, string user, string password)
        {
            string xml =
                   @"<repository name='cnsl' alias='cnsl' type='CourierWebserviceRepositoryProvider' visible='true'>
                                <url>{0}</url>
                                <login>{1}</login>
                                <password>{2}</password>
                            </repository>";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(string.Format(xml, url, user, password));

            XmlNode node = doc.SelectSingleNode("//repository");

            Repository repo = new Repository(node);
            EnableRemoteExtraction(repo);
        }
        #endregion

        #region dispose
        /// <summary>
        /// Releases the graph, the cache entry under the last graph key, the remote repository and
        /// the revision, then detaches every event handler. It leaves the provider session and
        /// global services to ExtractRevisions and Unload.
        /// </summary>
        public void Dispose()
        {
            // Experiment to clear memory after extraction
            if (m_ExtractionGraph != null)
                m_ExtractionGraph.Dispose();

            // Goes through the property setter, so only the field is cleared; reading
            // ExtractionGraph afterwards would try to build a new graph.
            ExtractionGraph = null;
            Services.Caching.ClearCacheItem(graphKey);

            if (m_RemoteRepository != null)
                m_RemoteRepository.Dispose();

            if (m_Revision != null)
                m_Revision.Dispose();

            this.RemoveAllEventHandlerListeners();
        }
        #endregion
    }
}
