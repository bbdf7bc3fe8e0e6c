using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Diagnostics;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Notifier;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Services;

namespace Umbraco.Courier.Core.Extraction
{
    public class RevisionExtraction : LicensedBaseRevisionHandler
    {
        #region Public Properties
        public OverwriteMode ItemOverwritemode
        {
            // NotDefined falls back to the site setting. Assigning NotDefined restores that
            // fallback.
            get
            {
                if (_itemOverWriteMode == OverwriteMode.NotDefined)
                {
                    return Settings.OverwriteItems;
                }
                return _itemOverWriteMode;
            }
            set
            {
                _itemOverWriteMode = value;
            }
        }

        public OverwriteMode DependencyOverwritemode
        {
            get
            {
                if (_dependencyOverWriteMode == OverwriteMode.NotDefined)
                {
                    return Settings.OverwriteDependencies;
                }
                return _dependencyOverWriteMode;
            }
            set
            {
                _dependencyOverWriteMode = value;
            }
        }

        public OverwriteMode ResourceOverwritemode
        {
            get
            {
                if (_resourceOverWriteMode == OverwriteMode.NotDefined)
                {
                    return Settings.OverwriteResources;
                }
                return _resourceOverWriteMode;
            }
            set
            {
                _resourceOverWriteMode = value;
            }
        }

        public bool CopyResourcesFromTempFolder
        {
            get { return _copyResourcesFromTempFolder; }
            set { _copyResourcesFromTempFolder = value; }
        }
        #endregion

        private OverwriteMode _itemOverWriteMode = OverwriteMode.NotDefined;
        private OverwriteMode _dependencyOverWriteMode = OverwriteMode.NotDefined;
        private OverwriteMode _resourceOverWriteMode = OverwriteMode.NotDefined;
        private bool _copyResourcesFromTempFolder = true;
        private readonly List<string> _resourceTransferHistory = new List<string>();

        public ItemIdentifierFilterCollection Filter { get; set; }
 
        public RevisionExtraction(ExecutionContext executionContext, Repository source, Repository destination, string revision)
            : base(executionContext, source, destination, revision)
        {
            Filter = new ItemIdentifierFilterCollection();
            IgnoredItems = new List<ItemIdentifier>();
            IgnoredResources = new List<string>();
            // The context keeps a reference to this extraction as the current one.
            this.Context.CurrentExtraction = this;
        }

        /// <summary>
        /// Runs the deployment in a fixed order. Pre-extract resources are transferred first, then
        /// ignores and filters are applied to the graph, items are extracted, the extraction queues
        /// are completed and post processing runs. After a commit, post-extract resources are
        /// transferred and the final queues are run.
        /// </summary>
        public void Extract()
        {
            CourierLogHelper.Info<RevisionExtraction>("Starting extraction");
            
            var args = new ExtractionEventArgs();    
            Extracting.Raise(this, args);
            ExtractionManagerEvents.NotifyExtract(this, args, false);
    
            CourierLogHelper.Info<RevisionExtraction>("Opens database session");
            // The session is keyed by UniqueId. Commit and Rollback below use the same key.
            Destination.Provider.OpenSession(UniqueId);

            CourierLogHelper.Info<RevisionExtraction>("Transfering pre-extraction files");
            // extract resources that are to be handled before the item is extracted
            TransferPreExtractResource();

            // Populate our extraction graph ready
            foreach (var ignored in IgnoredItems)
            {
                ExtractionGraph.Skip(ignored);
            }

            // Ensure graph Items are up to date
            if (Filter != null && Filter.Filters != null && Filter.Filters.Any())
            {
                ExtractionGraph.Filter(Filter);
            }
            // Cancellation from the Extracting event is checked only after the session is opened
            // and pre-extract resources are moved. A cancelled run does not commit or roll back.
            if (!args.Cancel)
            {
                try
                {
                    using (CourierBenchmark.TraceDuration<RevisionExtraction>(() => "Running ExtractReadyRevisionBatch", () => "Finished ExtractReadyRevisionBatch"))
                    {
                        ExtractReadyRevisionBatch();
                    }
                    Extracted.Raise(this, args);
                    // Raise the static Extracted event, not Extracting again.
                    ExtractionManagerEvents.NotifyExtract(this, args, true);

                    CourierLogHelper.Info<RevisionExtraction>("Completed extraction queue");
                    CompleteExtractionQueue();

                    CourierLogHelper.Info<RevisionExtraction>("Post processing");
                    //PostProcess
                    PostProcess();

                    CourierLogHelper.Info<RevisionExtraction>("Committing to database");
                    Destination.Provider.Commit(UniqueId);
                }
                catch (Exception ex)
                {
                    CourierLogHelper.Info<RevisionExtraction>("Rolling back changes due to errors");
                    Destination.Provider.Rollback(UniqueId);

                    var msg = CurrentItem != null ? 
                        string.Format("There was a problem with extracting database information for the item: Name:{0} | Id:{1} | Provider:{2}", CurrentItem.Name, CurrentItem.ItemId.Id, CurrentItem.Provider.Name) :
                        "There was a problem with extracting database information for the item: CurrentItem is null";

                    CourierLogHelper.Error<RevisionExtraction>(msg, ex);

                    throw;
                }
                
                CourierLogHelper.Info<RevisionExtraction>("Transfering post-extract resources");
                // extract resources that are to be handled after the item is extracted
                TransferPostExtractResource();

                CourierLogHelper.Info<RevisionExtraction>("Completing database transaction");
                // Finished with database deployment, send complete to the external targets
                CompleteDatabaseTransaction();

                CourierLogHelper.Info<RevisionExtraction>("Completing entire deployement");
                CompleteDeployment();
            }
        }

        /// <summary>
        /// Post-processes the nodes the graph has flagged, unless the PostProcessing event cancels.
        /// Skipped nodes have their flag cleared and are not sent on. Items cancelled by
        /// PostProcessingItem stay flagged but are not processed.
        /// </summary>
        private void PostProcess()
        {
            var args = new ExtractionEventArgs();
            PostProcessing.Raise(this, args);
            ExtractionManagerEvents.NotifyPostProcess(this, args, false);

            if (!args.Cancel)
            {
                // Get our items that have the post extraction processing flag
                var items = ExtractionGraph.ItemsReadyForPostProcessing();

                // Actuall trigger post processing event
                using (CourierBenchmark.TraceDuration<RevisionExtraction>(() => "Post processing " + items.Count + " items", 
                    () => "Finished PostProcessing"))
                {
                    var nodes = new List<ItemEventArgs>();

                    // With no flagged items, the queue completion and the PostProcessed event
                    // still run.
                    if (items.Count > 0)
                    {
                        foreach (var node in items)
                        {
                            if (node.Skip)
                            {
                                ExtractionGraph.MarkForPostProcessing(node.ItemId,
                                    false);
                                continue;
                            }

                            PopulateGraphNodeReference(node);

                            var postArgs = new ItemEventArgs(node.ReferenceItem.ItemId, node.ReferenceItem);
                            PostProcessingItem.Raise(this, postArgs);
                            ExtractionManagerEvents.NotifyPostProcessItem(this, postArgs, false);

                            if (!postArgs.Cancel)
                                nodes.Add(postArgs);

                        }
                        PostProcessItems(nodes);
                    }

                }

                CompletePostProcessingQueue();
                CourierLogHelper.Info<RevisionExtraction>("Completed post processing");
                PostProcessed.Raise(this, args);
                ExtractionManagerEvents.NotifyPostProcess(this, args, true);
            }
        }

        /// <summary>
        /// Extracts every node the graph reports as ready, in groups of Settings.BatchSize, then
        /// recurses until the graph is completed. With a BatchSize of 50 and 120 ready nodes, the
        /// groups hold 50, 50 and 20.
        /// </summary>
        private void ExtractReadyRevisionBatch()
        {
            var nodes = ExtractionGraph.ItemsReadyForProcessing();
            CourierLogHelper.Info<RevisionExtraction>("Extracting batch of " + nodes.Count + " items");

            // Group the extractions, we do this as some extractors such as XmlFileExtractor caches data and saves to file every x items
            foreach (var group in nodes.InGroupsOf(Settings.BatchSize))
            {
                var cleanGroup = new List<DependencyGraph.GraphNode>();
                foreach (var node in group)
                {
                    // A filter match is recorded both in the graph and on the node. Later passes
                    // and post processing can then see the skip without testing the filter again.
                    var skip = (Filter != null && Filter.IsMatch(node.ItemId));
                    if (skip)
                    {
                        // If the item is set to be filtered out then tell the graph to ignore it  
                        ExtractionGraph.Skip(node.ItemId);
                        node.Skip = true;
                    }
                    if (skip || node.Skip)
                    {
                        CourierLogHelper.Warn<RevisionExtraction>("Skipped: " + node.Name + " - " + node.GetType());
                        // reset the node IsReady to false so it doesn't get checked again
                        ExtractionGraph.MarkAsProcessed(node.ItemId);
                    }
                    else
                    {
                        cleanGroup.Add(node);
                    }

                }
                ExtractItems(cleanGroup);
            }
            // Do we still have more things todo? Note: the graph nodes are removed as we move through the extraction queue
            if (!ExtractionGraph.Completed())
            {
                // Hack to get around folder structures as they don't have a dependency on ancestory or vice versa.
                if (nodes.Count == 0)
                {
                    throw new InvalidOperationException("Extraction failed, the queue cannot be completed");
                }

                // Recursion picks up nodes that became ready once this batch was marked processed.
                // Each pass must shrink the graph, otherwise the empty-batch check above ends it
                // with an exception instead of looping forever.
                ExtractReadyRevisionBatch();
            }
            // everything is done so we return and carry on
        }

        /// <summary>
        /// Every provider found in the graph is notified, whether or not any of its items were
        /// extracted. The destination's ExtractionComplete queue runs after that.
        /// </summary>
        private void CompleteExtractionQueue()
        {
            var providers = ExtractionGraph.AllProviders();
            foreach (var provider in providers)
                provider.CompleteExtraction();

            Destination.Provider.ExecuteQueue(EventManagerSystemQueues.ExtractionComplete.ToString());
        }

        private void CompletePostProcessingQueue()
        {
            var providers = ExtractionGraph.AllProviders();
            foreach (var provider in providers)
                provider.CompletePostProcessing();

            Destination.Provider.ExecuteQueue(EventManagerSystemQueues.PostProcessingComplete.ToString());
        }

        private void CompleteDatabaseTransaction()
        {
            Destination.Provider.ExecuteQueue(EventManagerSystemQueues.DBTransactionComplete.ToString());
        }

        private void CompleteDeployment()
        {
            Destination.Provider.ExecuteQueue(EventManagerSystemQueues.DeploymentComplete.ToString());

            // Remove the cache revision
            Caching.ClearCacheItem(GraphKey);
        }

        /// <summary>
        /// extracts all resources that are specified as extracted before the item
        /// is extracted from the serialized item itself
        /// </summary>
        private void TransferPreExtractResource()
        {
            var providers =
                ExtractionGraph.AllProviders()
                               .Where(x => x.ResorceExtractionOrder == ResourceExtractionOrder.BeforeExtraction);

            foreach (var provider in providers)
            {
                var nodes = ExtractionGraph.All(provider.Id);

                foreach (var node in nodes)
                {
                    // Get item from revision
                    PopulateGraphNodeReference(node);
					TransferItemResources(node.ReferenceItem, ResourceExtractionOrder.BeforeExtraction);
                    
                }
            }
        }

        /// <summary>
        /// extracts all resources that are specified as extracted after the item
        /// is extracted from the serialized item itself
        /// </summary>
        private void TransferPostExtractResource()
        {
            var providers =
                ExtractionGraph.AllProviders()
                               .Where(x => x.ResorceExtractionOrder == ResourceExtractionOrder.AfterExtraction);

            foreach (var provider in providers)
            {
                var nodes = ExtractionGraph.All(provider.Id);

                foreach (var node in nodes)
                {
                    // Get item from revision
                    PopulateGraphNodeReference(node);
                    TransferItemResources(node.ReferenceItem, ResourceExtractionOrder.AfterExtraction);

                }
            }
        }

        public List<string> IgnoredResources { get; set; }
        public List<ItemIdentifier> IgnoredItems { get; set; }


        private string GraphKey
        {
            // The alias is lower-cased, so aliases differing only in case share one cache key. For
            // example, "MyRev" gives "courier_myrev_graph".
            get { return "courier_" + RevisionAlias.ToLower() + "_graph"; }
        }
        
        private Revision _revision;
        public DependencyGraph ExtractionGraph
        {
            get
            {
                if (_extractionGraph == null)
                {
                    PopulateGraph();
                }

                return _extractionGraph;
            }
        }
        private DependencyGraph _extractionGraph;
        public void PopulateGraph()
        {
            using (CourierBenchmark.TraceDuration<RevisionExtraction>(() => "Running PopulateGraph", () => "Finished PopulateGraph"))
            {
                _extractionGraph = PopulateGraphInternal();
            }
        }

        /// <summary>
        /// Reuses a graph already attached to the revision. Otherwise it deserializes every
        /// non-internal item, provider by provider in index order, compiles the graph and attaches
        /// it to the revision. Items that deserialize to null are left out of the graph.
        /// </summary>
        private DependencyGraph PopulateGraphInternal()
        {
            if (Revision.Graph != null)
                return Revision.Graph;

            var graph = new DependencyGraph(Context, ItemProviderCollection.Instance, false);

            var indexproviders = ItemProviderCollection.Instance.GetProvidersByIndex(this.Context);

            foreach (var provider in indexproviders)
            {
                var providertarget = provider;
                var items = this.Revision.RevisionCollection.Where(x => x.Value.InternalFile == false && x.Value.ItemId.ProviderId == providertarget.Id);
                foreach (var item in items)
                {
                    var loadingitem = item.Value.Deserialize(this.Context);
                    if (loadingitem != null)
                        graph.Load(loadingitem);
                }
            }

            graph.Compile();

            Revision.Graph = graph;

            // When MapGraph is set, a mind map of the graph is saved as <revision name>.bmd under
            // the revisions path, and the folder is created if it is missing.
            if (Settings.MapGraph)
            {
                // DO MAPPING
                var path = Courier.Core.Context.Current.MapPath(Settings.revisionsPath);
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                graph.ToMindmap().Save(System.IO.Path.Combine(path, this.Revision.Name + ".bmd"));
            }
            
            return graph;
        }

        public Revision Revision
        {
            get
            {
                if (_revision != null)
                    return _revision;

                // The revision is loaded once from the source and kept. Dispose releases it.
                _revision = Source.Provider.GetRevision(RevisionAlias);
                
                return _revision;
            }
        }

        #region Extraction events

        /// <summary>
		/// Event raised when a revision has completed its extraction process
		/// </summary>
		public event EventHandler<ExtractionEventArgs> Extracted;


		/// <summary>
		/// Event raised when a revision begins its extraction process
		/// </summary>
		public event EventHandler<ExtractionEventArgs> Extracting;

        /// <summary>
        /// Gets raised when a revision has been post processed
        /// </summary>
        public event EventHandler<ExtractionEventArgs> PostProcessed;

        /// <summary>
        /// Gets raised when a revision has been extracted and is being post processed
        /// </summary>
        public event EventHandler<ExtractionEventArgs> PostProcessing;

        /// <summary>
        /// Event raised when an revision item has been extracted
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractedItem;

        /// <summary>
        /// Event raised when a revision item is about to be extracted
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractingItem;

        /// <summary>
        /// Event raised when a revision item's resources has been extracted
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractedItemResources;
		
        /// <summary>
        /// Event raised when a revision item's resources is about to be extracted
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractingItemResources;

        /// <summary>
        /// Event raised when a revision item has been post processed
        /// </summary>
        public event EventHandler<ItemEventArgs> PostProcessedItem;

        /// <summary>
        /// Event raised when a revision item is being post processed
        /// </summary>
        public event EventHandler<ItemEventArgs> PostProcessingItem;

        #endregion

        private void ExtractItems(List<DependencyGraph.GraphNode> nodes)
        {
            // Hashes are fetched lazily and in one call for the whole group. They are only
            // requested if some node's overwrite mode actually needs a destination hash.
            Lazy<IDictionary<ItemIdentifier, string>> hashes = null;
            if (Destination.Provider is IExtractionTarget2)
            {
                var provider = (IExtractionTarget2)Destination.Provider;
                // The lambda captures the group's node list. Every node in the group is looked up
                // in the single GetHashes call, including nodes that later turn out to need no
                // extraction.
                hashes = new Lazy<IDictionary<ItemIdentifier, string>>(() => provider.GetHashes(nodes.Select(x => x.ItemId).ToArray()));
            }

            // Event holder for post eventing
            var nodeArgs = new List<ItemEventArgs>();

            // Extract nodes
            foreach (var node in nodes)
            {
                // Check if extraction is needed
                if (ExtractIsNeeded(node, hashes) == false)
                {
                    CourierLogHelper.Debug<RevisionExtraction>("Extraction skipped for node: " + node.ItemId);
                    // A node passed over is done, or it stays ready and the batches
                    // recurse without end.
                    ExtractionGraph.MarkAsProcessed(node.ItemId);
                    continue;
                }

                // Ensure reference is populated
                if (node.ReferenceItem == null)
                {
                    PopulateGraphNodeReference(node);
                }
                // A node whose item cannot be loaded is passed over silently, and marked
                // processed as above.
                if (node.ReferenceItem == null)
                {
                    ExtractionGraph.MarkAsProcessed(node.ItemId);
                    continue;
                }

				// Fire off our extracting event (if there's any listeners)
				var args = new ItemEventArgs(node.ReferenceItem.ItemId, node.ReferenceItem);
                ExtractingItem.Raise(this, args);
                ExtractionManagerEvents.NotifyExtractItem(this, args, false);

				// Ensure event hasn't cancelled the item
				if (args.Cancel == false)
				{
                    nodeArgs.Add(args);
				}
                else
                {
                    CourierLogHelper.Warn<RevisionExtraction>("Extraction cancelled by event handler for node: " + node.ItemId);
                    // A cancelled node is skipped.
                    ExtractionGraph.Skip(node.ItemId);
                }
            }

            //Call events using the cached event args.
            if (Destination.Provider is IExtractionTarget2)
            {
                var provider = (IExtractionTarget2)Destination.Provider;
                var result = provider.ExtractItems(nodeArgs.Select(x => x.Item).ToArray(), true);
                //then fire the events and assign the status to the original cached node/arg
                foreach (var arg in nodeArgs)
                {
                    // A batch target has to return an entry for every item it was given. A missing
                    // entry stops the run, which then rolls back in Extract.
                    if (result.ContainsKey(arg.ItemId) == false)
                        throw new InvalidOperationException("The extraction target did not return an entry with the id " + arg.ItemId);

                    var response = result[arg.ItemId];
                    CompleteItemExtraction(arg, response);
                }
            }
            else
            {
                //Call events using the cached event args.
                foreach (var arg in nodeArgs)
                {
                    var response = Destination.Provider.ExtractItem(arg.Item, true);
                    CompleteItemExtraction(arg, response);
                }                
            }
        }

        /// <summary>
        /// Copies the target's status onto the item and marks the node processed, so its dependants
        /// can become ready. The node is flagged for post processing if the target asked for it or
        /// the item already requested it.
        /// </summary>
        private void CompleteItemExtraction(ItemEventArgs args, RepositoryActionResponse response)
        {
            //assign and raise the event
            args.Item.Status = response.ItemStatus;
            var postProcessFlag = response.ItemStatus == ItemStatus.NeedPostProcessing || args.Item.PostProcess;

            ExtractedItem.Raise(this, args);
            ExtractionManagerEvents.NotifyExtractItem(this, args, true);

            // Mark node as processed
            ExtractionGraph.MarkAsProcessed(args.Item.ItemId);

            ProcessedItems++;

            if (response.ItemStatus != ItemStatus.Extracted)
            {
                CourierLogHelper.Warn<RevisionExtraction>("Item extraction did not complete, status returned: " + response.ItemStatus);
            }

            // The post processing flag is set after MarkAsProcessed. ItemsReadyForPostProcessing
            // later selects nodes by this flag.
            ExtractionGraph.MarkForPostProcessing(args.ItemId, postProcessFlag);

            if (postProcessFlag)
                CourierLogHelper.Info<RevisionExtraction>("Item {0} needs post processing", () => args.Item.Name);
        }

        private void TransferItemResources(Item item, ResourceExtractionOrder order)
        {
            if (item == null)
                throw new ArgumentNullException("item");
  
            if (item.Resources.Count == 0)
                return;
            var status = item.Status;
            // Trigger resource extraction event, copy extract object so handlers cannot alter the item
            var args = new ItemEventArgs(item.ItemId, item);
            ExtractingItemResources.Raise(this, args);
            ExtractionManagerEvents.NotifyExtractItemResources(this, args, false);

            // Capturing the status before the event is raised means a handler changing item.Status
            // cannot undo a Cancelled status.
            if (args.Cancel || status == ItemStatus.Cancelled)
                return;

            // Both transfer passes call this for every node. Only the pass matching the provider's
            // ResorceExtractionOrder transfers anything, though the resource events are still
            // raised on both passes.
            if (item.Provider.ResorceExtractionOrder != order)
                return;

            var batch = new List<ResourceTransfer>();

            foreach (var resource in item.Resources)
            {
                // The leading '~' is removed, so the ignore list and transfer history compare
                // paths in a single form.
                var resourcePath = resource.ExtractToPath.TrimStart('~');

                if (IO.IgnoreFile(resourcePath) || IgnoredResources.Contains(resourcePath) ||
                    _resourceTransferHistory.Contains(resourcePath))
                    continue;

                resource.ResourceContents = Source.Provider.GetResourceContents(
                    item.ItemId, null, resource, this.CopyResourcesFromTempFolder ? RevisionAlias : null);
         
                if (resource.ResourceContents != null)
                {
                    var resourceTransfer = new ResourceTransfer
                    {
                        Resource = resource,
                        OverWrite = true,
                    };
                    resourceTransfer.SetItemType(item.GetType());
                    resourceTransfer.ItemID = item.ItemId;
                    RevisionLog.Instance.AddItemEntry(item, GetType(), "resources",
                               "Adding  " + resource.Name + " (" +
                               resource.ResourceContents.Length +
                               " bytes) to resource transfer list",
                               LogItemEntryType.Information);
                    batch.Add(resourceTransfer);
                    _resourceTransferHistory.Add(resourcePath);
                }
                else
                {
                    RevisionLog.Instance.AddItemEntry(item, GetType(), "resources",
                               resource.Name + " Was not found",
                               LogItemEntryType.Warning);
                }
            }

            if (batch.Count > 0)
            {
                //Check the overwrite mode in the website before actually trying the transfer of resources
                // The mode set for this extraction (task, pages), not only the site default.
                var overWrite = ResourceOverwritemode;
                for (var i = 0; i < batch.Count; i++)
                {
                    var resource = batch[i].Resource;
                    var doTransfer = false;

                    switch (overWrite)
                    {
                        //if the resource is always overwritten, then we have to overwrite it.
                        case OverwriteMode.Always:
                            doTransfer = true;
                            break;

                        //If we never want to overwrite, check to see if the resource exists in the website, if not we can transfer it.
                        case OverwriteMode.Never:
                            // Never transfers a file only when the destination returns no hash for
                            // it, which means the file does not exist there.
                            var right = Destination.Provider.Hash(resource);
                            if (string.IsNullOrEmpty(right))
                                doTransfer = true;
                            break;

                        //If we should compare files then we check to see if the files are identical, if they are we don't need to overwrite it
                        //since it should be the same file in this case.
                        case OverwriteMode.Compare:
                            var left = resource.GetHash();
                            right = Destination.Provider.Hash(resource);
                            if (string.IsNullOrEmpty(right) || right != left)
                                doTransfer = true;
                            break;
                    }

                    if (doTransfer == false)
                    {
                        // Removing from the list while indexing it needs the i-- step, so the
                        // element that moves into slot i is not skipped.
                        batch.RemoveAt(i);
                        i--;

                        RevisionLog.Instance.AddItemEntry(item, GetType(), "resources",
                           "Compare: " + resource.ExtractToPath +
                           " is identical to destination and is ignored " + order.ToString(),
                           LogItemEntryType.Warning);
                    }
                }

                RevisionLog.Instance.AddItemEntry(item, GetType(), "resources", "Transfering " + batch.Count + " files in one batch on the event: " + order.ToString(),
                        LogItemEntryType.Success);
                
                try
                {
                    Destination.Provider.TransferResources(batch.ToArray());
                }
                catch (WebException webException)
                {
                    string errorMsg = "The endpoint did not reply as expected when trying to fetch resources for this extraction. This could happen due to file sizes being too large to be handled by Courier. ";
                    if (batch.Any())
                    {
                        errorMsg += "The current extraction task is working with these resources: ";
                        foreach (var resourceTransfer in batch)
                        {
                            errorMsg += resourceTransfer.Resource.PackageFromPath + "; ";
                        }
                    }
                    CourierLogHelper.Error<RevisionExtraction>(errorMsg, webException);
                    //throw a custom exception, for now it's very generic since we don't want anybody to intercept this.
                    throw new WebException(errorMsg, webException);
                }
               
                // Iterate through each resource and dispose of the stream
                foreach (var resource in item.Resources)
                {
                    resource.ResourceContents = null;

                    if (resource.DeferredResourceContent != null)
                        resource.DeferredResourceContent.Dispose();
                }
            }

            ExtractedItemResources.Raise(this, args);
            ExtractionManagerEvents.NotifyExtractItemResources(this, args, true);
        }
        /// <summary>
        /// Loads the serialized item for a node from the revision's stored files the first time it
        /// is needed. An empty ExtractToPath asks for the item itself rather than one of its files.
        /// The result is written back to the graph with SetReference.
        /// </summary>
        private void PopulateGraphNodeReference(DependencyGraph.GraphNode node)
        {
            if (node.ReferenceItem == null)
            {
                var resource = new Resource { ExtractToPath = string.Empty };

                var itemstream = Source.Provider.GetResourceContents(node.ItemId, null, resource, RevisionAlias);

                // Populate our cache item
                // The abstract Item cannot be deserialised; the node's item provider
                // reads its concrete type.
                node.ReferenceItem = itemstream == null ? null : ItemProviderCollection.Instance.GetProvider(node.ItemId.ProviderId, Context).Deserialize(node.ItemId, new System.IO.MemoryStream(itemstream));
                ExtractionGraph.SetReference(node);
            }

        }

        /// <summary>
        /// Returns true if extraction is required
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool ExtractIsNeeded(DependencyGraph.GraphNode node, Lazy<IDictionary<ItemIdentifier, string>> hashes)
        {
            if (node == null) throw new ArgumentNullException("node");

            var mode = this.ItemOverwritemode;

            if (node.IsDependency)
                mode = DependencyOverwritemode;

            switch (mode)
            {
                case OverwriteMode.Always:
                    return true;
                case OverwriteMode.Never:

                    string right;
                    // The batched hashes are used only if the lazy lookup returned at least one
                    // entry. If it returned nothing, each node falls back to a single Hash call on
                    // the destination.
                    if (Destination.Provider is IExtractionTarget2 && hashes != null && hashes.Value.Count > 0)
                    {
                        right = hashes.Value.ContainsKey(node.ItemId) ?  hashes.Value[node.ItemId] : null;
                    }
                    else
                    {
                        right = Destination.Provider.Hash(node.ItemId);
                    }
                   
                    //if no hash our item has not been deployed previously
                    if (string.IsNullOrEmpty(right))
                        return true;

                    break;
                case OverwriteMode.Compare:

                    string right2;
                    if (Destination.Provider is IExtractionTarget2 && hashes != null && hashes.Value.Count > 0)
                    {
                        right2 = hashes.Value.ContainsKey(node.ItemId) ? hashes.Value[node.ItemId] : null;
                    }
                    else
                    {
                        right2 = Destination.Provider.Hash(node.ItemId);
                    }
                    string left = node.Hash;

                    //if no hashes or the hashes are different, then we want to Extract  
                    if (string.IsNullOrEmpty(right2) || right2 != left)
                        return true;

                    break;
                default:
                    return true;
            }

            return false;
        }

        private void PostProcessItems(List<ItemEventArgs> nodeArgs)
        {
            if (Destination.Provider is IExtractionTarget2)
            {
                var provider = (IExtractionTarget2)Destination.Provider;
                var result = provider.PostProcessItems(nodeArgs.Select(x => x.Item).ToArray(), true);
                foreach (var arg in nodeArgs)
                {
                    var response = result[arg.ItemId];
                    if (response == null)
                        throw new InvalidOperationException("The response did not return a result for id " + arg.ItemId);
                    CompletePostProcessItem(arg, response.ItemStatus);
                }
            }
            else
            {
                // Each item is post-processed by its own call. A DebugDuration threshold of 1000
                // limits timing logs to the slower items.
                foreach (var arg in nodeArgs)
                {
                    var item = arg.Item;
                    using (CourierBenchmark.DebugDuration<RevisionExtraction>(() => "Running PostProcessItem: " + item.Name, () => "Finished PostProcessItem", 1000))
                    {
                        CurrentPostProcessingItem = item;

                        var itemStatus = Destination.Provider.PostProcess(item, true);

                        CompletePostProcessItem(arg, itemStatus.ItemStatus);
                    }
                }
            }
        }

        private void CompletePostProcessItem(ItemEventArgs arg, ItemStatus status)
        {
            if (arg == null)
                throw new ArgumentNullException("arg");
            var item = arg.Item;
            item.Status = status;
            CurrentPostProcessingItem = item;

            if (item.Status != ItemStatus.Extracted)
            {
                CourierLogHelper.Warn<RevisionExtraction>(
                string.Format(
                    "Post processing for item {0} returned the status: {1}",
                    item.Name, item.Status));
            }

            // An item that returns NeedPostProcessing again stays flagged. Any other status clears
            // its flag.
            ExtractionGraph.MarkForPostProcessing(
                item.ItemId,
                item.Status == ItemStatus.NeedPostProcessing);

            PostProcessedItem.Raise(this, arg);

            ExtractionManagerEvents.NotifyPostProcessItem(this, arg, true);
        }

        /// <summary>
        /// The event handlers are cleared so that subscribers are not kept alive by this object
        /// after it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                if (_revision != null)
                {
                    _revision.Dispose();
                }

                Extracted = null;
                Extracting = null;
                PostProcessed = null;
                PostProcessing = null;
                ExtractedItem = null;
                ExtractingItem = null;
                ExtractedItemResources = null;
                ExtractingItemResources = null;
                PostProcessedItem = null;
                PostProcessingItem = null;
            }

            base.Dispose(disposing);
        }
    }
}
