using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.Enums;
// Nothing of this namespace is used and it does not exist.
//using Umbraco.Courier.ProviderModel;
using System.Collections;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.ProviderModel;
// Nothing of this namespace is used and it does not exist.
//using Umbraco.Courier.Core.ResourceModel.Handlers;
using Umbraco.Courier.Core.Notifier;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Diagnostics;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core.Packaging
{
    /// <summary>
    /// Builds one revision package from a queue of item ids. Packaging runs in rounds until every
    /// queued id is processed. When instant compare is on, items whose hash already matches the
    /// target are skipped, and dependencies the target already has are not queued.
    /// </summary>
    public class RevisionPackaging : LicensedBaseRevisionHandler
    {
        #region Private Fields
        //A list of ItemIdentifier's that need to be packaged
        private ItemIdentifierCollection _packagingQueue;
        /// <summary>
        /// Created on first access, so items can be queued before Package is called.
        /// </summary>
        public ItemIdentifierCollection Queue
        {
            get
            {
                if (_packagingQueue == null)
                    _packagingQueue = new ItemIdentifierCollection();
                
                return _packagingQueue;
            }
        }

        //A list of ItemIdentifier's that will be filtered out of packaging
        public ItemIdentifierFilterCollection Filter { get; set; }

        private RevisionManifest _revisionManifest = null;

		private bool _copyResourcesToTempFolder = true;
		public bool CopyResourcesToTempFolder
		{
			get
			{
				return _copyResourcesToTempFolder;
			}
			set
			{
				_copyResourcesToTempFolder = value;
			}
		}

        private bool _instantCompareEnabled = false;
        public bool InstantCompareEnabled { get { return _instantCompareEnabled; }}
        /// <summary>
        /// Has no effect unless instant compare is enabled in Settings. When it does take effect,
        /// Package opens a session on the target, and Dispose disposes the target's provider.
        /// </summary>
        public void EnableInstantCompare(Repository target)
        {
            if (!Settings.InstantCompareEnabled)
            {
                return;
            }
            _instantCompareTarget = target;
            _instantCompareEnabled = true;
        }
        private Repository _instantCompareTarget;

        // since packaging may query the same target for multiple hashes a lot, cache those we already have
        private IDictionary<ItemIdentifier, string> _remoteHashesCache = new Dictionary<ItemIdentifier, string>();

        public CompareList RevisionHashset = new CompareList();

        private DependencyGraph _packagingGraph = null;

        #endregion

        #region Constructors
        public RevisionPackaging(ExecutionContext executionContext, Repository source, Repository destination, string revision)
            : base(executionContext, source, destination, revision)
        {
            Filter = new ItemIdentifierFilterCollection();
            // Registers this instance on the shared context, so code that only has the context can
            // reach the current packaging run.
            Context.CurrentPackaging = this;
        }
        #endregion

        /// <summary>
        /// Packages all the items in the queue.
        /// Packaging involves taking the item from the queue
        /// and getting all of it's Umbraco dependent things.
        /// This method will package all items which need to be packaged.
        /// It will serialize the packaged item to xml on disk, as well
        /// as any resources to the folder.
        /// In addition it will take any resource contents and serialize
        /// them to file by there path.  The actual resource file
        /// reference will be removed from the item and onto the
        /// ResourceContents property for serialization.
        /// This will ensure package size is kept as small as possible
        /// </summary>
        public void Package()
        {
          using(CourierBenchmark.DebugDuration<RevisionPackaging>("Packaging " + RevisionAlias))
          {
            // raise event to determin if this process should be canceled
            var queuingArgs = new PackagingEventArgs();
            PackagingQueue.Raise(this, queuingArgs);
            PackagingManagerEvents.NotifyPackage(this, queuingArgs, false);
            // Cancelling here returns before any session is opened and before anything is written.
            if (queuingArgs.Cancel) return;

            // Open a transaction on the destination and instant compare sources if applicable
            Source.Provider.OpenSession(UniqueId);
            if (_instantCompareEnabled) {
                _instantCompareTarget.Provider.OpenSession(UniqueId);
            }
            
            #region Check required software versions
            // The version check runs only when there is a target to compare against. Without
            // instant compare, the package is built without it.
            if (_instantCompareEnabled)
            {
                // Only the versions exposed by the version item provider are checked here.
                var versionItemsWithMismatching = new List<Tuple<SystemItem, string, string>>();
                var itemProvider = ItemProviderCollection.Instance.GetProvider(ItemProviderIds.VersionItemProviderGuid, Context);
                foreach (var provider in itemProvider.AvailableSystemItems())
                {
                    var item = itemProvider.Package(provider.ItemId);
                    item.Name = provider.Name;
                    var sourceHash = Source.Provider.Hash(provider.ItemId);
                    var destinationHash = _instantCompareTarget.Provider.Hash(provider.ItemId);
                    
                    // An empty destination hash is not counted as a mismatch, so a target that
                    // reports no version for an item passes. Hashes are compared ignoring case.
                    if (!string.IsNullOrEmpty(destinationHash) && !InvariantEqualIgnoreWhiteSpace(sourceHash, destinationHash))
                    {
                        CourierLogHelper.Info<RevisionPackaging>(string.Format("Version mismatch (local/remote) {0} / {1}", sourceHash, destinationHash));
                        versionItemsWithMismatching.Add(new Tuple<SystemItem, string, string>(provider, sourceHash, destinationHash));
                    }
                }
                if (versionItemsWithMismatching.Any())
                {
                    var err = string.Format("The software versions detected on the source and destination are not the " +
                        "same. In order to proceed the same softare versions must exist on both the source and the destination. {0}",
                        string.Join(",", versionItemsWithMismatching.Select(x => string.Format("Source: {0}, Destination: {1}", x.Item2, x.Item3)).ToArray()));
                    // The details are keyed by the system item's Name, so two mismatching items
                    // with the same name would make ToDictionary throw ArgumentException.
                    throw new VersionMismatchException(err, versionItemsWithMismatching.ToDictionary(x => x.Item1.Name, x => new Tuple<string, string>(x.Item2, x.Item3)));
                }
            }
            #endregion

            #region Check data integrity
            // The integrity check can be disabled in Settings. Even when it is enabled, it only
            // collects problems in instant compare mode, so otherwise the list stays empty and
            // nothing is thrown.
            if (!Settings.DisableDataIntegrityCheck)
            {
                var dataIntegrityItemsWithProblems = new List<Tuple<SystemItem, string, string>>();
                if (_instantCompareEnabled)
                {
                    var itemProvider = ItemProviderCollection.Instance.GetProvider(ItemProviderIds.DataIntegrityProviderGuid, Context);
                    foreach (var provider in itemProvider.AvailableSystemItems())
                    {
                        var sourceHash = Source.Provider.Hash(provider.ItemId);
                        var destinationHash = _instantCompareTarget.Provider.Hash(provider.ItemId);
                        // Data-integrity hashes are the raw counts ("0" = no problem), as
                        // the messages below print them.
                        var zeroHash = "0";
                        // && binds tighter than ||, so each side is tested on its own. A side
                        // counts as a problem when its hash is present and differs from the hash
                        // of "0". A missing or empty hash on a side is not a problem.
                        if (!string.IsNullOrEmpty(sourceHash) && sourceHash != zeroHash || (!string.IsNullOrWhiteSpace(destinationHash) && destinationHash != zeroHash))
                        {
                            CourierLogHelper.Info<RevisionPackaging>(string.Format("Data integrity mismatch (number of invalid items on local / number of invalid items on remote) {0} / {1}", sourceHash, destinationHash));
                            dataIntegrityItemsWithProblems.Add(new Tuple<SystemItem, string, string>(provider, sourceHash, destinationHash));
                        }
                    }
                }
                if (dataIntegrityItemsWithProblems.Any())
                {
                    var err = string.Format("We've detected a bit of a problem which prevents you from being able to deploy content. Please give this error message and the link https://docs.example/documentation/add-ons/data-integrity/ to your system adminsitrator {0}",
                        string.Join(",", dataIntegrityItemsWithProblems.Select(x => string.Format("Number of invalid items on source: {0}, number of invalid items on destination: {1}", x.Item2, x.Item3)).ToArray()));
                    // Keyed by Name like the version check, so duplicate names would also throw
                    // here.
                    throw new DataIntegrityException(err, dataIntegrityItemsWithProblems.ToDictionary(x => x.Item1.Name, x => new Tuple<string, string>(x.Item2, x.Item3.ToString())));
                }
            }
            #endregion

            //this will recursively call itself to package each item in the queue
            //as it goes through dependencies
            PackageBatch();

            //raise event notifying that the queue has been packaged and the package if being saved to file
            PackagedQueue.Raise(this, queuingArgs);
            PackagingManagerEvents.NotifyPackage(this, queuingArgs, true);

            //Last step, wrap up the packaging
            CompleteQueue();
          }
        }

        /// <summary>
        /// Responsible for managing the packaging of one round of the queue in batches, will call itself (PackageBatch)
        /// recursively until the entire queue has been packaged
        /// </summary>
        private void PackageBatch()
        {
            // let the providers in the queue burn down one at a time
            using (CourierBenchmark.DebugDuration<RevisionPackaging>("Packaging a batch"))
            {
                // loop through all item providers
                foreach (ItemProvider provider in ItemProviderCollection.Instance.GetProvidersByIndex(Context))
                {
                    // get a list of all items in the queue for the given provider
                    var itemsInQueue = Queue.ItemsForProcessing(provider.Id);

                    // Process in batches in case the queue is super long
                    foreach (var batch in itemsInQueue.InGroupsOf(Settings.BatchSize))
                    {
                        // Collects the non-child dependencies of this batch, so their presence on
                        // the target can be checked with one bulk call after the batch.
                        var itemsToResolve = new List<ChildDependencyLookup>();

                        var batchArray = batch.ToArray();
                        
                        // Pre-fetch require hashes from the instant compare target
                        IDictionary<ItemIdentifier, string> prefetchedIdToHashMap = null;
                        // The prefetch happens only for targets that support bulk hash lookup.
                        // CompareAndStoreItem relies on the map being non-null under this same
                        // condition.
                        if (_instantCompareEnabled && (_instantCompareTarget.Provider is IPackagingTarget2))
                        {
                            prefetchedIdToHashMap = GetTargetHashes((IPackagingTarget2)_instantCompareTarget.Provider, batchArray.Select(x => x.ItemId).ToArray());
                        }

                        //loop through each item which has been requested and is not yet processed
                        foreach (var itemInQueue in batchArray)
                        {
                            if (itemInQueue.ItemId != null)
                            {
                            // Items with an empty id are marked skipped and processed without
                            // being packaged, so they cannot keep the queue from completing.
                            if (!String.IsNullOrEmpty(itemInQueue.ItemId.Id))
                            {
                                // when children are included .GetChildren returns all children including for exmaple the system folder
                                // it has an empty string as identifier and will (continue to) break here 
                                var result = PackageItem(itemInQueue);

								if (result != null)
								{
								    // Copies the packaged name back onto the queue entry, so the
								    // saved queue.xml carries names.
								    itemInQueue.Name = result.Item.Name;
                                    var dependencies = CompareAndStoreItem(result, provider, itemInQueue, prefetchedIdToHashMap);

                                    itemsToResolve.AddRange(dependencies);
                                }
								else
								{
									// A null result means an event cancelled the item or the
									// source returned nothing. It is still marked processed below.
									itemInQueue.Skipped = true;
                                    CourierLogHelper.Warn<RevisionPackaging>("PackageItem returned null for item " + itemInQueue.ItemId);
								}


                                // regardless of where we exit from, if the item was on the queue, it's been processed
                                itemInQueue.Processed = true;
                                // Marking the item processed is what eventually lets
                                // Queue.Completed() end the recursion at the bottom of
                                // PackageBatch.
                                Queue.MarkAsProcessed(itemInQueue.ItemId);
                            }
                            else
                            {
                                itemInQueue.Skipped = true;
                                Queue.MarkAsProcessed(itemInQueue.ItemId);
                            }   
                            }
                        }
                        if (_instantCompareEnabled)
                        {
                            var packagingTarget = _instantCompareTarget.Provider as IPackagingTarget2;
                            if (packagingTarget != null)
                            {

                                // One call for the whole batch. Distinct removes duplicates when
                                // several items share a dependency.
                                var existingChildHashes = GetTargetHashes(packagingTarget, itemsToResolve.SelectMany(x => x.DependentIds).Distinct());

                                foreach (var lookup in itemsToResolve)
                                {
                                    var source = lookup.DependentIds;
                                    // Only dependencies with no hash on the target are queued. A
                                    // dependency the target already has is not queued, even when
                                    // its hash differs.
                                    foreach (var dependency in source.Where(x => !existingChildHashes.ContainsKey(x)))
                                    {
                                        Queue.AddDependency(dependency, lookup.Level, lookup.MaxDependencyLevel);
                                    }
                                }
                            }
                            else
                            {
                                foreach (var lookup in itemsToResolve)
                                {
                                    foreach (var dependency in lookup.DependentIds)
                                    {
                                        var existingHash = _instantCompareTarget.Provider.Hash(dependency);
                                        // This is the fallback for targets without bulk lookup:
                                        // one Hash call per dependency. The dependency is queued
                                        // only when the target returns no hash for it.
                                        if (String.IsNullOrEmpty(existingHash))
                                        {
                                            Queue.AddDependency(dependency, lookup.Level, lookup.MaxDependencyLevel);
                                        }
                                    }
                                }
                            }
                        }
                    }
                            
                }
            }
            //check the queue if not all items in the queue have been packaged yet!
            if (!Queue.Completed())
            {
                //package next batch if the queue still has items that need packaging left
                PackageBatch();
            }
        }

        /// <summary>
        /// Returns target hashes for the given ids, asking the target only for ids not already in
        /// the instance cache. Ids the target does not return are absent from the result, and
        /// callers treat that as "not on the target". For example, if A is cached and B and C are
        /// not, only B and C are requested; if the target knows only B, the result holds A and B.
        /// </summary>
        private Dictionary<ItemIdentifier, string> GetTargetHashes(IPackagingTarget2 target, IEnumerable<ItemIdentifier> ids)
        {
            var hashMap = new Dictionary<ItemIdentifier, string>();
            var idsToRequest = new HashSet<ItemIdentifier>();

            foreach (var id in ids)
            {
                if (_remoteHashesCache.ContainsKey(id))
                {
                    //already have this one stored
                    if (!hashMap.ContainsKey(id))
                    {
                        hashMap.Add(id, _remoteHashesCache[id]);
                    }
                }
                else
                {
                    //have to get this one from the remote side
                    idsToRequest.Add(id);
                }
            }

            if (idsToRequest.Count > 0)
            {
                var fetchedIdMap = target.GetHashes(idsToRequest.ToArray());
                foreach (var item in fetchedIdMap)
                {
                    // Cached for the lifetime of this instance. Later batches and rounds that hit
                    // the same id make no remote call.
                    _remoteHashesCache[item.Key] = item.Value;
                    // Only ids missing from the cache were requested, so these keys are not in
                    // hashMap yet.
                    hashMap.Add(item.Key, item.Value);
                }
            }
            return hashMap;
        }

        /// <summary>
        /// Packages a single item from a given queue item.  This will get it's Umbraco dependencies
        /// and resource contents so they can be recreated on the destination from the data.
        /// </summary>
        /// <param name="itemInQueue"></param>
        /// <remarks></remarks>
        private ItemWithHash PackageItem(QueuedItemIdentifier itemInQueue)
        {
            if (itemInQueue == null)
            {
                throw new ArgumentNullException("itemInQueue");
            }
                
            var itemId = itemInQueue.ItemId;

			// flag if this item is filtered from being packaged
			var isFiltered = (Filter.IsMatch(itemInQueue.ItemId));

            // Before package event with cancel
            var eventArgs = new ItemEventArgs(itemId);
            PackagingItem.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyPackageItem(this, eventArgs, false);
            if (eventArgs.Cancel)
            {
                return null;
            }

            // Get the knowledge of how to associate and store this type of data
            ItemWithHash itemWithHash = Source.Provider.PackageAndHash(itemId);
            if (itemWithHash == null)
            {
                return null;
            }

            // Set item type (if previously defined via manifest, this value is overwritten)
            itemWithHash.Item.ItemType = itemInQueue.ItemType;

            // Sort collection event with cancel
            eventArgs = new ItemEventArgs(itemId, itemWithHash.Item);
            PackagingItemResources.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyPackageItemResourceCollection(this, eventArgs, false);
            
            // prepare the collections as we're fileterd and will want to empty them and notify the listeners
            if (isFiltered)
            {
                // A filtered item keeps its data but loses all resources and dependencies, so
                // nothing further is queued from it.
                itemWithHash.Item.Resources = new ResourceCollection(itemWithHash.Item.ItemId);
                itemWithHash.Item.Dependencies = new DependencyCollection(itemWithHash.Item.ItemId);
            }

            // If PackagingItemResources is cancelled, the per-resource events are skipped and the
            // resources stay as they are.
            if (!eventArgs.Cancel)
            {
                // Multi-layered filtering... ugh
                var cancelledResources = new List<Resource>();

                foreach (var resource in itemWithHash.Item.Resources)
                {
                    var args = new ResourceEventArgs(resource, itemWithHash.Item);
                    PackagingItemResource.Raise(this, args);
                    
					//if the event was cancelled, the resource is removed from the item

                    if (!args.Cancel)
                    {
					    // Recorded per resource. SaveItemResources later skips resources marked
					    // NotFound.
					    resource.NotFound = !Source.Provider.HasResourceData(itemWithHash.Item.ItemId,itemWithHash.Item.GetType(), resource);
	                    if (resource.NotFound == false && resource.ResourceContents == null && resource.HasDeferredResourceContents() == false)
	                    {
	                        //without md5ing everything on the front-end when comparing items, or hitting the backoffice endpoints 
							//once or twice for every resource, this is the best way to ensure we only access file streams once (per 
							//instance of RevisionPackaging), and keep that data around and avoid calls or fs streams per item. The 
							//little bit of additional memory is likely a small price to pay.
							var res1 = resource;
	                        // res1 pins the current resource for the lambda. The contents are read
	                        // at most once per resource, on first use. LazyThreadSafetyMode.None
	                        // means the value must not be first read from several threads at once.
	                        resource.DeferredResourceContent = new DeferredResourceContents(new Lazy<byte[]>(() => Source.Provider.GetResourceContents(itemWithHash.Item.ItemId,itemWithHash.Item.GetType(), res1), System.Threading.LazyThreadSafetyMode.None));
	                    }
					    PackagedItemResource.Raise(this, args);
                    }
					else
                    {
                        cancelledResources.Add(resource);
                    }           
                }

                // Resources are removed after the loop because removing them while enumerating the
                // collection would throw.
                foreach (var cancelledResource in cancelledResources)
                {
                    itemWithHash.Item.Resources.Remove(cancelledResource);
                }
                PackagingManagerEvents.NotifyPackageItemResourceCollection(this, eventArgs, true);
            }

			eventArgs.Item = itemWithHash.Item;


		    // Done with resource storage
            PackagedItem.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyPackageItem(this, eventArgs, true);
            return itemWithHash;
        }

        /// <summary>
        /// Hashes the item and stores the package along with any resource contents
        /// </summary>
        /// <param name="itemWithHash"></param>
        /// <param name="provider"></param>
        /// <param name="itemInQueue"></param>
        /// <param name="prefetchedHashes"></param>
        /// <remarks></remarks>
        private IEnumerable<ChildDependencyLookup> CompareAndStoreItem(ItemWithHash itemWithHash, ItemProvider provider, QueuedItemIdentifier itemInQueue, IDictionary<ItemIdentifier, string> prefetchedHashes)
        {
            // Stays false when instant compare is off, so every item is then stored.
            bool identical = false;
            if (_instantCompareEnabled)
            {
	            string itemHash = itemWithHash.Hash;
	            string comparisonHash = "";
				// get local and remote hashes, turn into checkHashes
				if (_instantCompareTarget.Provider is IPackagingTarget2)
				{
                    // Ids missing from the prefetched map become empty, which counts as "not on
                    // the target".
                    comparisonHash = !prefetchedHashes.ContainsKey(itemWithHash.Item.ItemId) ? string.Empty : prefetchedHashes[itemWithHash.Item.ItemId];
				}
				else
				{
					comparisonHash = _instantCompareTarget.Provider.Hash(itemWithHash.Item.ItemId);
				}

				var localChanged = false;

				// If any dependency that travels with this item is queued and not skipped, the
				// item is treated as changed and stored even when its own hash matches.
				foreach (Dependency dependencyOf in itemWithHash.Item.Dependencies)
				{
					if (!dependencyOf.TransferObjectWithDependency) continue;

					if (Queue.Contains(dependencyOf.ItemId))
					{
						var queuedItem = Queue[dependencyOf.ItemId];
						if (!queuedItem.Skipped)
						{
							localChanged = true;
						}
					}
				}

				if (!localChanged)
				{
					// Identical only when the remote hash is present and equal ignoring case. An
					// empty remote hash always leads to storing.
					if (string.IsNullOrEmpty(comparisonHash) == false && InvariantEqualIgnoreWhiteSpace(itemHash, comparisonHash))
                    {
                        identical = true;
                    }
					else if (!string.IsNullOrEmpty(comparisonHash)) // if the remote hash is empty then NOT the same
					{
                        CourierLogHelper.Info<RevisionPackaging>(string.Format("{0}: {1} hash-mismatch (local/remote) {2} / {3}", itemWithHash.Item.Provider.Name, itemWithHash.Item.ItemId.Id, itemHash, comparisonHash));
					}
				}
            }

            //If the hashes are identical, skip this item!
            if (identical)
            {
                // Event raise with skipped notice
                var eventArgs = new ItemEventArgs(itemWithHash.Item.ItemId, itemWithHash.Item);
                SkippedItem.Raise(this, eventArgs);
                itemInQueue.Skipped = true;
            }
            else
            {
                if (CopyResourcesToTempFolder) {
                    // Resources are saved from clones before SaveItemFile runs, so clearing
                    // ResourceContents there does not affect what is written here.
                    SaveItemResources(itemWithHash.Item, itemWithHash.Item.Resources.Select(resource => resource.Clone()).ToArray());
                }
                // Identical items are not saved and get no entry in RevisionHashset.
                SaveItemFile(itemWithHash, provider.ExtractionDirectory);
                    
                //Event raise with stored notice
                var eventArgs = new ItemEventArgs(itemWithHash.Item.ItemId, itemWithHash.Item);
                StoredItem.Raise(this, eventArgs);
            }

            //Load dependencies into the relationship graph

            return LoadDependenciesIntoGraph(itemWithHash.Item, itemInQueue, identical);
        }

		/// <summary>
		/// Compares ordinally ignoring case only; whitespace is not trimmed.
		/// </summary>
		private static bool InvariantEqualIgnoreWhiteSpace(string localHash, string remoteHash)
		{
			return string.Equals(localHash, remoteHash, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Any dependencies of the current item which have it's ChildItem property set to true
		/// are dependencies which are child items to the packaged item and will be included in
		/// the package to be re-created on the destination
		/// </summary>
		/// <param name="item"></param>
		/// <param name="itemInQueue"></param>
		/// <param name="filtered"></param>
        private IEnumerable<ChildDependencyLookup> LoadDependenciesIntoGraph(Item item, QueuedItemIdentifier itemInQueue, bool filtered)
		{
			// any dependencies marked as a child item must be added into the queue as an item
			// to be packaged
			Queue.AddDependencyRange(item.Dependencies.Where(x => x.IsChild).ToList(), itemInQueue.Level + 1, itemInQueue.MaxDependencyLevel);
		    // The child dependencies were queued just above, before any of the early returns
		    // below. The remaining checks only decide about non-child dependencies.
		    var children = item.Dependencies.Where(x => !x.IsChild).ToArray();
		    if (children.Length == 0)
		    {
				return Enumerable.Empty<ChildDependencyLookup>();
            }
			// Non-child dependencies are followed only for items of type Item or Dependency.
			if (item.ItemType != ItemType.Item && item.ItemType != ItemType.Dependency)
				return Enumerable.Empty<ChildDependencyLookup>();

			// The third argument receives the identical flag from CompareAndStoreItem, so a
			// skipped Dependency does not pull in its own dependencies.
			if (item.ItemType == ItemType.Dependency && filtered)
				return Enumerable.Empty<ChildDependencyLookup>();

	        // Stops at the requested depth. For example, with MaxDependencyLevel 1, dependencies
	        // of a level 1 item are not followed.
	        if (itemInQueue.Level >= itemInQueue.MaxDependencyLevel)
		        return Enumerable.Empty<ChildDependencyLookup>();

			// any non-child dependencies must be added to the dependency tree
			// to exist as resolved dependent relationships
			var returnValue = new List<ChildDependencyLookup>();

            // Instant compare mode
            if (_instantCompareEnabled)
            {
                var packagingTarget = _instantCompareTarget.Provider as IPackagingTarget2;
                // Check to see if the packaging target supports multiple hash resolution
                if (packagingTarget != null)
                {
  
                    // Add all dependencies that force a hash check
                    foreach (var dependentOnly in children.Where(x => x.ForceHashCheck))
                    {
                        Queue.AddDependency(dependentOnly.ItemId, itemInQueue.Level + 1, itemInQueue.MaxDependencyLevel);
                    }
                    var nonEvaluatedDependencies = children.Where(x => !x.ForceHashCheck).Select(x => x.ItemId).ToArray();
                    // One lookup per item for the remaining ids. PackageBatch checks them in bulk
                    // after the batch.
                    returnValue.Add(new ChildDependencyLookup(item.ItemId, itemInQueue.Level + 1, itemInQueue.MaxDependencyLevel, nonEvaluatedDependencies));
                }
                else
                {
                    // packaging target not compatible with optimised APIs- evaluate the dependencies in the slower way
                    foreach (var dependent in children)
                    {
                        if (dependent.ForceHashCheck)
                        {
                            Queue.AddDependency(dependent.ItemId, itemInQueue.Level + 1, itemInQueue.MaxDependencyLevel);
                        }
                        else
                        {
                            returnValue.Add(new ChildDependencyLookup(item.ItemId, itemInQueue.Level + 1, itemInQueue.MaxDependencyLevel, new[] { dependent.ItemId }));
                        }
                    }
                }
            }
            else
            {
                // Without a target to compare with, every dependency is queued, child or not.
                Queue.AddDependencyRange(item.Dependencies, itemInQueue.Level + 1, itemInQueue.MaxDependencyLevel);
            }
            return returnValue;
        }
        /// <summary>
        /// Holds the non-child dependencies of one item with the level they would be queued at,
        /// until their presence on the target is known.
        /// </summary>
        private class ChildDependencyLookup
        {
            public ChildDependencyLookup(ItemIdentifier itemId, int level, int maxDependencyLevel, ItemIdentifier[] dependentIds)
            {
                ItemId = itemId;
                Level = level;
                MaxDependencyLevel = maxDependencyLevel;
                DependentIds = dependentIds;
            }

            public ItemIdentifier ItemId { get; private set; }
            public ItemIdentifier[] DependentIds { get; private set; }
            public int Level { get; private set; }
            //since some deep dependencys exist (media), but the user could have requested a lower level (documentType children), 
            //make sure we know what that lower level is.
            public int MaxDependencyLevel {get;private set;}
        }
        /// <summary>
        /// Gets the dependency graph for this packaging operation.
        /// This requires the entire package to be read into memory and is therefor
        /// somewhat expensive.
        /// If the GenerateHashes option is false then this property will not be populated.
        /// </summary>
        public DependencyGraph PackagingGraph
        {
            get
            {
                if (_packagingGraph == null)
                    _packagingGraph = new DependencyGraph(Context, ItemProviderCollection.Instance, true);

                return _packagingGraph;
            }
        }

        /// <summary>
        /// All steps of packaging which need to occur after the queue has been packaged
        /// e.g. all items stored to file, writing manifest etc...
        /// </summary>
        private void CompleteQueue()
        {
            // Before complete event, with cancel
            var eventArgs = new PackagingEventArgs();
            Completing.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyComplete(this, eventArgs, false);
            if (eventArgs.Cancel)
            {
                //do not complete the queue
                return;
            }

            // Writes the compare data and the dependency graph only when hashes are generated. The
            // manifest and the queue below are written either way.
            if(GenerateHashes)
            {
                //save the new compare XML document to the destination
                XmlDocument check = new XmlDocument();
                check.AppendChild(RevisionHashset.ToXml(check));

                var compareResource = new Resource()
                {
                    ExtractToPath = "",
                    Name = RevisionAlias + ".couriercompare",
                    ResourceContents = Settings.Encoding.GetBytes(check.OuterXml),
                    TemporaryStoragePath = "../" + RevisionAlias + ".couriercompare"
                };
                Destination.Provider.SaveResourceContents(null, null, compareResource, RevisionAlias);

                //save our generated packaging dependency graph to the destination
                PackagingGraph.Compile();
                 var graphResource = new Resource()
                {
                    ExtractToPath = "",
                    Name = RevisionAlias + ".couriergraph",
                    ResourceContents = Settings.Encoding.GetBytes(PackagingGraph.ToXml().OuterXml),
                    TemporaryStoragePath = "../" + RevisionAlias + ".couriergraph"
                };
                Destination.Provider.SaveResourceContents(null, null, graphResource, RevisionAlias);
            }

			// A manifest exists only when items were queued through AddToQueue(RevisionManifest).
			if (_revisionManifest != null)
			{
                //if a manifest was specified, save the manifest out to file to the destination
				var manifestResource = new Resource()
				{
					ExtractToPath = "",
					Name = "manifest.xml",
					ResourceContents = Settings.Encoding.GetBytes(_revisionManifest.ToXml().OuterXml),
					TemporaryStoragePath = "../manifest.xml"
				};
				Destination.Provider.SaveResourceContents(null, null, manifestResource, RevisionAlias);
			}


                //Save the queue out to file
                var resource = new Resource()
                {
                    ExtractToPath = "",
                    Name = "queue.xml",
                    ResourceContents = Serialization.Serializer.Serialize(Queue, typeof(ItemIdentifierCollection)),
                    TemporaryStoragePath = "../queue.xml"
                };
                // The queue is saved last, after packaging, so it includes every dependency added
                // during the rounds, with its Processed and Skipped flags.
                Destination.Provider.SaveResourceContents(null, null, resource, RevisionAlias);
            


            //raise event for packaging is completed and file has been saved
            Completed.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyComplete(this, eventArgs, true);
        }

        #region Data Storage

        private void SaveItemFile(ItemWithHash item, string extractionDirectory)
        {
            // HACK: reset resource contents to empty, the provider will handle content serialization
            foreach (var resource in item.Item.Resources)
                {
                    // When enabled in Settings, resource bytes are left out of the item file,
                    // since SaveItemResources stores them separately.
                    if (Settings.stripResourcesFromCourierFiles)
                    {
                        resource.ResourceContents = null;
                    }
                }

                if (GenerateHashes)
                {
                    // Compare data is recorded before SaveItem, for stored items only.
                    RevisionHashset.AddSourceItem(item, Destination.Provider);
                }

                // Store the item
                Destination.Provider.SaveItem(item.Item, extractionDirectory, RevisionAlias);
        }
        /// <summary>
        /// Saves any resources to the extraction folder as specified by the resource extract path value
        /// This will make copies of all related resources into the destination folder 
        /// Similar to the method above, but acts upon the item passed rather than the queue
        /// </summary>
        /// <param name="i"></param>
        /// <param name="resources"></param>
        private void SaveItemResources(Item i, Resource[] resources)
        {
            // Save any resources to the extraction folder as specified by the resource extract path value
            // this will make copies of all related resources into the destination folder 
            for(int re = 0; re < resources.Length; re++)
            {
                // skip if the resource wasn't found in the source
                if (resources[re].NotFound)
                    continue;
                Destination.Provider.SaveResourceContents(i.ItemId,i.GetType(), resources[re], RevisionAlias);
            }

        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether generate hashes.?
        /// </summary>
        public bool GenerateHashes
        {
            get { return _generateHashes; }
            set { _generateHashes = value; }
        }

        private bool _generateHashes = true;

        #endregion
        #region Queue manipulation
        /// <summary>
        /// Adds an item to the queue, this will take the ItemId specified
        /// and try to get it's Umbraco dependencies from the current source 
        /// provider.  The item is not yet packaged in this stage but will be
        /// when the Package method is called. 
        /// </summary>
        /// <param name="itemId"></param>
        public void AddToQueue(ItemIdentifier itemId)
        {
            // int.MaxValue means no depth limit.
            AddToQueue(itemId, int.MaxValue);
        }
        
        /// <summary>
        /// Adds an item to the queue, this will take the ItemId specified
        /// and try to get it's Umbraco dependencies from the current source 
        /// provider.  The item is not yet packaged in this stage but will be
        /// when the Package method is called. 
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="maxDependencyLevel"></param>
        public void AddToQueue(ItemIdentifier itemId, int maxDependencyLevel)
        {                      
            AddToQueue(itemId, false, maxDependencyLevel);
            
        }

		
        /// <summary>
        /// Adds an item to the queue, this will take the ItemId specified
        /// and try to get it's Umbraco dependencies from the current source 
        /// provider.  The item is not yet packaged in this stage but will be
        /// when the Package method is called.  To include all of the item's
        /// children in the queue pass true for includeChildren.
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="includeChildren"></param>
        /// <param name="maxDependencyLevel"></param>
        public void AddToQueue(ItemIdentifier itemId, bool includeChildren, int maxDependencyLevel)
        {
            // Before add event, with cancel
            var eventArgs = new ItemEventArgs(itemId);
            AddingItem.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyAdd(this, eventArgs, false);
            if (eventArgs.Cancel)
            {
                return;
            }

            // -1 is accepted as "no limit" and mapped to int.MaxValue.
            if (maxDependencyLevel == -1)
                maxDependencyLevel = int.MaxValue;

            //add the item, which in turn will get it's dependencies and add them to the queue
            Queue.Add(itemId, ItemType.Item, maxDependencyLevel);
            //Event Raise after event notifying of the added item
            AddedItem.Raise(this, eventArgs);
            PackagingManagerEvents.NotifyAdd(this, eventArgs, true);

            //this will get all children of the item and include them in the queue also
            if (includeChildren)
            {
                // Children are queued with the same depth limit as the parent, and without their
                // own children.
                AddToQueue(Source.Provider.GetChildren(itemId).ToList(), maxDependencyLevel);
            }
        }

        /// <summary>
        /// Adds all items in the item id collection to the queue. 
        /// </summary>
        /// <param name="itemIdCollection"></param>
        /// <param name="maxDependencyLevel"></param>
        public void AddToQueue(ItemIdentifierCollection itemIdCollection, int maxDependencyLevel)
        {
            foreach (var item in itemIdCollection)
            {
                AddToQueue(item.ItemId, maxDependencyLevel);
            }
        }

        /// <summary>
        /// Adds all items from the given xml document iinto the packaging queue so that they
        /// actually are packaged.
        /// </summary>
        /// <param name="xd"></param>
        public void _AddToQueue(XmlDocument xd)
        {
            // Loads the ids into the queue directly, with no adding events raised.
            Queue.LoadFromXml(xd);
        }
        /// <summary>
        /// Adds all items from the given xml file in the filepath
        /// into the packaging queue so that they actually are packaged.
        /// </summary>
        /// <param name="filepath"></param>
        public void _AddToQueue(string filepath)
        {
            Queue.LoadFromXml(filepath);
        }

        /// <summary>
        /// Given a revision manifest file, this will add the providers items as specified in the 
        /// manifest into the queue for packaging.  A bit funky due to backwards and forwards compatability
        /// </summary>
        /// <param name="manifest"></param>
        public void AddToQueue(RevisionManifest manifest)
        {
            if (manifest == null) 
                throw new ArgumentNullException("manifest");
            
            _revisionManifest = manifest;
            foreach (Provider p in manifest.Providers)
            {
                // The provider's -1 is rewritten to int.MaxValue on the manifest object itself, so
                // the saved manifest carries the converted value.
                if (p.DependecyLevel == -1)
                    p.DependecyLevel = int.MaxValue;

                // IncludeAll queues every root item of the provider together with its children.
                if (p.IncludeAll)
                {
                    AddToQueue(Source.Provider.GetRootItems(p.Id).ToList(), p.DependecyLevel);
                }
                else
                {
                    AddToQueue(p.Items, p.DependecyLevel);
                }
            }
        }
        /// <summary>
        /// The recursive bit of the manifest classes
        /// </summary>
        /// <param name="items"></param>
        /// <param name="maximumDependencyLevel"></param>
        private void AddToQueue(List<Umbraco.Courier.Core.Collections.Manifests.Item> items, int maximumDependencyLevel)
        {
            foreach (var item in items)
            {
                AddToQueue(item.GetIdentifier(Context), item.IncludeChildren, maximumDependencyLevel);
                if (item.IncludeChildren)
                {
                    // forces all children to be packaged
                    AddToQueue(Source.Provider.GetChildren(item.GetIdentifier(Context)).ToList(), maximumDependencyLevel);
                }
                else if (item.Items != null && item.Items.Count > 0)
                {
					//only include specified items
                    AddToQueue(item.Items, maximumDependencyLevel);
                }
            }
        }
        /// <summary>
        /// Adds all items from all providers to the packaging queue so ALL items are packaged.
        /// This can be a long process.
        /// </summary>
        public void AddAllProvidersToQueue(bool clear)
        {
            if (clear)
                ClearQueue();
            
            var providers = ItemProviderCollection.Instance.GetProviders(Context);
            foreach (var provider in providers)
            {
                AddToQueue(Source.Provider.GetRootItems(provider.Id).ToList(), int.MaxValue);
            }
        }
        /// <summary>
        /// Adds the specified items to the queue, including their children.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="maximumDependencyLevel"></param>
        public void AddToQueue(List<SystemItem> items, int maximumDependencyLevel)
        {
            AddToQueue(items, true, maximumDependencyLevel);
        }

        /// <summary>
        /// Adds all items in the list to the queue
        /// </summary>
        public void AddToQueue(List<SystemItem> items, bool includeChildren, int maximumDependencyLevel)
        {
            foreach (SystemItem item in items)
            {
                // Queued without children. Children are added below only when the item reports
                // having them and includeChildren is true.
                AddToQueue(item.ItemId, maximumDependencyLevel);
                
                if (item.HasChildren)
                {
                    if (includeChildren)
                    {
                        AddToQueue(Source.Provider.GetChildren(item.ItemId).ToList(), maximumDependencyLevel);
                    }
                }

            }
        }
        /// <summary>
        /// Clears the current packaging queue - requires that manual package is called again before sending!
        /// </summary>
        public void ClearQueue()
        {
            Queue.Clear();
        }

        #endregion

        #region Events
		/// <summary>
		/// Raised after an item has been successfully added to the queue
		/// </summary>
		public event EventHandler<ItemEventArgs> AddedItem;
		/// <summary>
		/// Raised before an item is added to the queue
		/// </summary>
		public event EventHandler<ItemEventArgs> AddingItem;
		/// <summary>
		/// Raised after an item has been packaged
		/// </summary>
		public event EventHandler<ItemEventArgs> PackagedItem;
		/// <summary>
		/// Raised before an item is packaged
		/// </summary>
		public event EventHandler<ItemEventArgs> PackagingItem;
		/// <summary>
		/// Raised when an item is identical on the target and is skipped
		/// </summary>
		public event EventHandler<ItemEventArgs> SkippedItem;
		/// <summary>
		/// Raised after a stored has been packaged and stored to file
		/// </summary>
		public event EventHandler<ItemEventArgs> StoredItem;
		/// <summary>
		/// Raised after item resources are packaged
		/// </summary>
		[Obsolete("Do not use, this is never actually raised, it will be removed in future versions")]
		public event EventHandler<ItemEventArgs> PackagedItemResources;
		/// <summary>
		/// Raised before item resources are packaged
		/// </summary>
		public event EventHandler<ItemEventArgs> PackagingItemResources;

		/// <summary>
		/// Raised after item resource is packaged
		/// </summary>
		public event EventHandler<ResourceEventArgs> PackagedItemResource;
		/// <summary>
		/// Raised before item resource is packaged - can set CAncel on the event args, which will result in that resource being excluded from the package entirely
		/// </summary>
		public event EventHandler<ResourceEventArgs> PackagingItemResource;


		/// <summary>
		/// Raised after the package has been completed and stored
		/// </summary>
		public event EventHandler<PackagingEventArgs> Completed;
		/// <summary>
		/// Raised before the package is completed and stored
		/// </summary>
		public event EventHandler<PackagingEventArgs> Completing;
		/// <summary>
		/// Raised after all items in the queue have been packaged
		/// </summary>
		public event EventHandler<PackagingEventArgs> PackagedQueue;
		/// <summary>
		/// Raised before packaging process has started and the package is saved to file
		/// </summary>
		public event EventHandler<PackagingEventArgs> PackagingQueue;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                // The target's provider is disposed only when instant compare was actually
                // enabled, since that is the only case where a session was opened on it.
                if (_instantCompareEnabled)
                {
                    _instantCompareTarget.Provider.DisposeIfDisposable();
                }
                _remoteHashesCache?.Clear();
                _remoteHashesCache = null;
            }
            base.Dispose(disposing);
        }
    }
}
