/*
 * Wraps each stage of an item's life (deserializing, packaging, comparing, extracting and
 * post-processing) in one pattern: a public method raises a cancellable "before" event, calls a
 * virtual or abstract Handle* method for the real work, updates the item's Status, then raises an
 * "after" event. Subclasses must implement HandlePack, HandleExtract and the byte-array
 * HandleDeserialize, and the other Handle* methods have working defaults. Packaging, extraction
 * and post-processing also notify ResolutionManager.Instance before and after the handler runs.
 * The default comparisons package the current state of the same ItemId and diff it against the
 * incoming item. The provider's ExecutionContext must be assigned before any member that reads it
 * is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Provides a base class for all item providers to extend from
    /// </summary>
    public abstract class ItemProvider : ProviderBase, IItemProvider
    {
        /// <summary>
        /// XmlIgnore and ScriptIgnore keep this field out of XmlSerializer and JavaScriptSerializer
        /// output, so a serialized provider carries no context.
        /// </summary>
        [XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        private ExecutionContext _executionContext;

        /// <summary>
        /// Every read goes through this getter, so DatabasePersistence and any subclass code using
        /// the context will also throw when no context has been assigned.
        /// </summary>
        [XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public override ExecutionContext ExecutionContext
        {
            get
            {
                if (_executionContext == null)
                    throw new Exception("No execution context has been assigned, perhaps this provider was not resolved from the ItemProviderCollection?");

                // Each read signals activity on the context before returning it, so even a plain
                // property access counts as use of the context.
                _executionContext.OnContextActivity();
                return _executionContext;
            }
            // The setter does no null check; assigning null makes the next read throw.
            set { _executionContext = value; }
        }

        private string _extractionDirectory;
        /// <summary>
        /// Falls back to the provider's Name in lower case when nothing, or an empty string, was
        /// assigned. For example, with Name "Templates" and no value set, the result is
        /// "templates".
        /// </summary>
        public string ExtractionDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_extractionDirectory))
                    return Name.ToLower();

                return _extractionDirectory;
            }
            set { _extractionDirectory = value; }
        }

        [XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public ItemCrudProvider DatabasePersistence
        {
            // Reads through the ExecutionContext getter, so it throws the same exception when no
            // context is assigned.
            get { return ExecutionContext.DatabasePersistence; }
        }

        private ResourceExtractionOrder _resourceExtractionOrder;
        [System.Web.Script.Serialization.ScriptIgnore]
        [XmlIgnore]
        public ResourceExtractionOrder ResorceExtractionOrder
        {
            get { return _resourceExtractionOrder; }
            set { _resourceExtractionOrder = value; }
        }

        /// <summary>
        /// Providers that never assign an icon report "icon-document".
        /// </summary>
        private string _providerIcon = "icon-document";
        [XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public string ProviderIcon
        {
            get { return _providerIcon; }
            set { _providerIcon = value; }
        }

        /// <summary>
        /// Returns null rather than an empty collection when a Comparing handler cancels, and marks
        /// the item Cancelled, so callers must check for null. Status is set to Compared before
        /// Compared fires, so handlers of that event see the updated status.
        /// </summary>
        public ItemConflictCollection Compare(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnComparing(e);

            if (!e.Cancel)
            {
                // The default HandleCompare calls Package, so comparing an item also raises the
                // Packaging and Packaged events and the ResolutionManager packaging hooks for the
                // same ItemId.
                var conflicts = HandleCompare(item);
                item.Status = ItemStatus.Compared;

                e = new ItemEventArgs(item.ItemId, item);
                OnCompared(e);

                return conflicts;
            }

            item.Status = ItemStatus.Cancelled;
            return null;
        }

        /// <summary>
        /// Follows the same cancel, handle and status steps as Compare, but diffs the item's
        /// Dependencies through HandleCompareDependencies.
        /// </summary>
        [Obsolete("This is no longer used and will be removed in future versions")]
        public ItemConflictCollection CompareDependencies(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnComparingDependencies(e);

            if (!e.Cancel)
            {
                var conflicts = HandleCompareDependencies(item);
                item.Status = ItemStatus.Compared;

                e = new ItemEventArgs(item.ItemId, item);
                OnComparedDependencies(e);

                return conflicts;
            }

            item.Status = ItemStatus.Cancelled;
            return null;
        }

        /// <summary>
        /// Follows the same steps as Compare but diffs the Resources collections. On cancel it
        /// returns null and leaves the item Cancelled.
        /// </summary>
        public ItemConflictCollection CompareResources(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnComparingResources(e);

            if (!e.Cancel)
            {
                var conflicts = HandleCompareResources(item);
                item.Status = ItemStatus.Compared;

                e = new ItemEventArgs(item.ItemId, item);
                OnComparedResources(e);

                return conflicts;
            }
            item.Status = ItemStatus.Cancelled;
            return null;
        }

        public Item Deserialize(ItemIdentifier id, Stream stream)
        {
            // A null stream, or a seekable zero-length one, returns null without raising any event.
            if (stream == null || (stream.CanSeek && stream.Length == 0))
                return null;

            //ensure the stream is rewound to it's start
            if (stream.CanSeek)
                stream.Position = 0;

            // The before-event carries the identifier but no item yet, because nothing has been
            // read at this point.
            var e = new ItemEventArgs(id, null);
            OnDeserializing(e);

            if (!e.Cancel)
            {
                try
                {
                    // The stream overload of HandleDeserialize defaults to reading the whole
                    // stream into a byte array and calling the abstract byte-array overload, so a
                    // subclass that implements only the byte-array overload still works here.
                    var item = HandleDeserialize(id, stream);
                    // Provider and Deserialized status are set before Deserialized fires, so
                    // handlers receive an item already bound to this provider.
                    item.Provider = this;
                    item.Status = ItemStatus.Deserialized;

                    e = new ItemEventArgs(item.ItemId, item);
                    OnDeserialized(e);

                    // A handler that cancels the after-event makes the method return null, and the
                    // item it was shown is left marked Cancelled.
                    if (!e.Cancel)
                        return item;
                    item.Status = ItemStatus.Cancelled;
                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException, the exception XmlSerializer raises on bad
                    // input, is rewrapped with the identifier and provider type. Other exceptions
                    // propagate unchanged.
                    throw new InvalidOperationException("Could not deserialize item " + id + " with provider " + GetType(),
                                                        ex);
                }
            }

            return null;
        }

        /// <summary>
        /// A null or zero-length array returns null without raising any event. Otherwise it follows
        /// the same steps as the stream overload.
        /// </summary>
        [Obsolete("Use the Deserialize method with a stream instead")]
        public Item Deserialize(ItemIdentifier id, byte[] byteArray)
        {
            if (byteArray == null || byteArray.Length == 0)
                return null;

            var e = new ItemEventArgs(id, null);
            OnDeserializing(e);

            if (!e.Cancel)
            {
                try
                {
                    var item = HandleDeserialize(id, byteArray);
                    item.Provider = this;
                    item.Status = ItemStatus.Deserialized;

                    e = new ItemEventArgs(item.ItemId, item);
                    OnDeserialized(e);

                    if (!e.Cancel)
                        return item;
                    item.Status = ItemStatus.Cancelled;
                }
                catch (InvalidOperationException ex)
                {
                    throw new InvalidOperationException("Could not deserialize item " + id + " with provider " + GetType(),
                                                        ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Binds an already built item to this provider and marks it Deserialized without raising
        /// any event or calling a handler.
        /// </summary>
        public Item Associate(Item foreignItem)
        {
            if (foreignItem == null)
                throw new ArgumentNullException("foreignItem");

            foreignItem.Provider = this;
            foreignItem.Status = ItemStatus.Deserialized;
            //we don't serialize the associate calls because they shouldn't be doing any modification

            return foreignItem;
        }

        /// <summary>
        /// ResolutionManager is told about the item before its status changes and before
        /// HandleExtract runs, and again after it finishes. The returned item is whatever
        /// HandleExtract returned, not necessarily the instance passed in.
        /// </summary>
        public Item Extract(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnExtracting(e);
            if (!e.Cancel)
            {
                ResolutionManager.Instance.ExtractingItem(item, this);
                item.Status = ItemStatus.Extracted;

                try
                {
                    item = HandleExtract(item);
                }
                catch (Exception ex)
                {
                    // Any exception from HandleExtract is wrapped with the item's ID, Name and
                    // runtime type. item still refers to the incoming instance here, because the
                    // assignment never completed.
                    throw new ApplicationException(string.Format("Error extracting item, ID: {0}, Name: {1}, Type: {2}",
                                                    item.ItemId, item.Name, item.GetType()), ex);
                }

                // Nothing reads the after-event's Cancel flag, so an Extracted handler cannot stop
                // the item from being returned.
                e = new ItemEventArgs(item.ItemId, item);
                ResolutionManager.Instance.ExtractedItem(item, this);
                OnExtracted(e);
            }
            else
            {
                item.Status = ItemStatus.Cancelled;
            }

            return item;
        }

        /// <summary>
        /// Cancelling ExtractingResource returns the resource unchanged, with no status change,
        /// because resources carry no Status here.
        /// </summary>
        public Resource ExtractResource(Item item, Resource resource)
        {
            var e = new ResourceEventArgs(resource, item.ItemId);
            OnExtractingResource(e);

            if (!e.Cancel)
            {
                resource = HandleExtractResource(item, resource);
                e = new ResourceEventArgs(resource, item.ItemId);
                OnExtractedResource(e);
            }

            return resource;
        }

        /// <summary>
        /// Status is set to Extracted before the handler runs. The default handler replaces each
        /// resource in place with the result of ExtractResource, so per-resource events fire for
        /// every entry.
        /// </summary>
        public Item ExtractResourceCollection(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnExtractingResourceCollection(e);

            if (!e.Cancel)
            {
                item.Status = ItemStatus.Extracted;
                item = HandleExtractResourceCollection(item);
                e = new ItemEventArgs(item.ItemId, item);
                OnExtractedResourceCollection(e);
            }
            else
            {
                item.Status = ItemStatus.Cancelled;
            }

            return item;
        }

        /// <summary>
        /// Empty by default. Subclasses may override it to finish provider-wide extraction work.
        /// </summary>
        public virtual void CompleteExtraction()
        {

        }

        /// <summary>
        /// Returns null when Packaging is cancelled, when HandlePack returns null, or when a
        /// Packaged handler cancels.
        /// </summary>
        public Item Package(ItemIdentifier id)
        {
            var e = new ItemEventArgs(id, null);
            OnPackaging(e);

            if (!e.Cancel)
            {
                Item item = HandlePack(id);

                if (item != null)
                {
                    ResolutionManager.Instance.PackagingItem(item, this);
                    // A handler may leave ItemId unset, and the requested identifier is filled in
                    // so that later lookups and events use the same id.
                    if (item.ItemId == null)
                        item.ItemId = id;
                    item.Provider = this;
                    item.Status = ItemStatus.Packaged;
                    e = new ItemEventArgs(id, item);
                    ResolutionManager.Instance.PackagedItem(item, this);
                    OnPackaged(e);
                }

                // When HandlePack returned null, e is still the Packaging args, whose Cancel was
                // false, so the null item is returned.
                if (!e.Cancel)
                    return item;
            }
            return null;
        }

        /// <remarks>
        /// HANDLE DEPENDENCIES IS OBSOLETE AND HAS NEVER BEEN IMPLEMENTD
        /// </remarks>
        [Obsolete("This doesnt do anything at all since HandleDependencies is obsoleted and has never been implemented, dependencies should be included in the Package method")]
        public Item FindDependencies(Item item)
        {
            // Calls the handler directly without raising events or changing status. The default
            // handler returns the item unchanged.
            item = HandleDependencies(item);

            return item;
        }

        /// <summary>
        /// On cancel the original resource is returned untouched. Otherwise the handler's result,
        /// which may be a different instance, is returned.
        /// </summary>
        public Resource PackageResource(ItemIdentifier itemId, Resource resource)
        {
            var e = new ResourceEventArgs(resource, itemId);
            OnPackagingResource(e);

            if (!e.Cancel)
            {
                resource = HandlePackageResource(itemId, resource);
                e = new ResourceEventArgs(resource, itemId);
                OnPackagedResource(e);
            }

            return resource;
        }

        /// <summary>
        /// Unlike ExtractResourceCollection, this does not set a status on success. It only marks
        /// the item Cancelled when PackagingResourceCollection is cancelled.
        /// </summary>
        public Item PackageResourceCollection(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnPackagingResourceCollection(e);

            if (!e.Cancel)
            {
                item = HandlePackageResourceCollection(item);
                e = new ItemEventArgs(item.ItemId, item);
                OnPackagedResourceCollection(e);
            }
            else
            {
                item.Status = ItemStatus.Cancelled;
            }

            return item;
        }

        /// <summary>
        /// Empty by default. Subclasses may override it to finish provider-wide packaging work.
        /// </summary>
        public virtual void CompletePackaging()
        {

        }


        /// <summary>
        /// Status is set to Extracted before HandlePostProcess so the handler can change it.
        /// Afterwards, any status other than NeedPostProcessing is reset to Extracted. For example,
        /// a handler that sets Compared ends as Extracted, while one that sets NeedPostProcessing
        /// keeps it.
        /// </summary>
        public Item PostProcess(Item item)
        {
            var e = new ItemEventArgs(item.ItemId, item);
            OnPostProcessing(e);
            if (!e.Cancel)
            {
                ResolutionManager.Instance.PostProcessingItem(item, this);
                item.Status = ItemStatus.Extracted;
                item = HandlePostProcess(item);
                if (item.Status != ItemStatus.NeedPostProcessing)
                    item.Status = ItemStatus.Extracted;
                e = new ItemEventArgs(item.ItemId, item);
                ResolutionManager.Instance.PostProcessedItem(item, this);
                OnPostProcessed(e);
            }
            else
            {
                item.Status = ItemStatus.Cancelled;
            }


            return item;
        }


        /// <summary>
        /// Empty by default. Subclasses may override it to finish provider-wide post-processing
        /// work.
        /// </summary>
        public virtual void CompletePostProcessing()
        {

        }


        /// <summary>
        /// Searches level by level through the whole tree. It first scans every item at the current
        /// level for an Id that matches case-insensitively under the current culture. Only then
        /// does it descend into each item that reports HasChildren, loading that item's children
        /// through AvailableSystemItems(ItemId).
        /// </summary>
        private SystemItem Find(IEnumerable<SystemItem> items, string id)
        {
            foreach (SystemItem item in items)
            {
                // With id "abc", an item whose Id is "ABC" matches, and a sibling match is always
                // preferred over a deeper one.
                if (string.Equals(item.ItemId.Id, id, StringComparison.CurrentCultureIgnoreCase))
                    return item;
            }

            foreach (SystemItem item in items)
            {
                if (item.HasChildren)
                {
                    List<SystemItem> children = AvailableSystemItems(item.ItemId);
                    // A parent whose provider returns null or no children is skipped rather than
                    // searched.
                    if (children == null || children.Count <= 0)
                        continue;

                    SystemItem found = Find(children, id);
                    if (found != null)
                        return found;
                }
            }

            // Null means no item in the tree had a matching Id.
            return null;
        }


        /// <summary>
        /// Occurs after an item has been packaged
        /// </summary>
        public event EventHandler<ItemEventArgs> Packaged;
        /// <summary>
        /// Occurs before an item is packaged. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> Packaging;
        /// <summary>
        /// Packaging handlers can set Cancel on the args to make Package return null before
        /// HandlePack runs. The other On* methods follow the same null-check-then-invoke pattern.
        /// </summary>
        protected virtual void OnPackaging(ItemEventArgs e)
        {
            if (Packaging != null)
                Packaging(this, e);
        }
        protected virtual void OnPackaged(ItemEventArgs e)
        {
            if (Packaged != null)
                Packaged(this, e);
        }

        /// <summary>
        /// Occurs after a resource collection has been packaged
        /// </summary>
        public event EventHandler<ItemEventArgs> PackagedResourceCollection;
        /// <summary>
        /// Occurs before a resource collection is packaged. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> PackagingResourceCollection;
        protected virtual void OnPackagingResourceCollection(ItemEventArgs e)
        {
            if (PackagingResourceCollection != null)
                PackagingResourceCollection(this, e);
        }
        protected virtual void OnPackagedResourceCollection(ItemEventArgs e)
        {
            if (PackagedResourceCollection != null)
                PackagedResourceCollection(this, e);
        }

        /// <summary>
        /// Occurs after a resource has been packaged
        /// </summary>
        public event EventHandler<ResourceEventArgs> PackagedResource;
        /// <summary>
        /// Occurs before a resource is packaged. This event is cancellable.
        /// </summary>
        public event EventHandler<ResourceEventArgs> PackagingResource;
        protected virtual void OnPackagingResource(ResourceEventArgs e)
        {
            if (PackagingResource != null)
                PackagingResource(this, e);
        }
        protected virtual void OnPackagedResource(ResourceEventArgs e)
        {
            if (PackagedResource != null)
                PackagedResource(this, e);
        }

        /// <summary>
        /// Occurs after an item has been extracted
        /// </summary>
        public event EventHandler<ItemEventArgs> Extracted;
        /// <summary>
        /// Occurs before an item is extracted. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> Extracting;
        protected virtual void OnExtracting(ItemEventArgs e)
        {
            if (Extracting != null)
                Extracting(this, e);

        }
        protected virtual void OnExtracted(ItemEventArgs e)
        {
            if (Extracted != null)
                Extracted(this, e);

        }

        /// <summary>
        /// Occurs after a resource collection has been extracted
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractedResourceCollection;
        /// <summary>
        /// Occurs before a resource collection is extracted. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> ExtractingResourceCollection;
        protected virtual void OnExtractingResourceCollection(ItemEventArgs e)
        {
            if (ExtractingResourceCollection != null)
                ExtractingResourceCollection(this, e);

        }
        protected virtual void OnExtractedResourceCollection(ItemEventArgs e)
        {
            if (ExtractedResourceCollection != null)
                ExtractedResourceCollection(this, e);

        }

        /// <summary>
        /// Occurs after a resource has been extracted
        /// </summary>
        public event EventHandler<ResourceEventArgs> ExtractedResource;

        /// <summary>
        /// Occurs before a resource is extracted. This event is cancellable.
        /// </summary>
        public event EventHandler<ResourceEventArgs> ExtractingResource;
        protected virtual void OnExtractingResource(ResourceEventArgs e)
        {
            if (ExtractingResource != null)
                ExtractingResource(this, e);

        }
        protected virtual void OnExtractedResource(ResourceEventArgs e)
        {
            if (ExtractedResource != null)
                ExtractedResource(this, e);

        }

        /// <summary>
        /// Occurs after resources have been compared
        /// </summary>
        public event EventHandler<ItemEventArgs> ComparedResources;

        /// <summary>
        /// Occurs before resources have been compared. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> ComparingResources;
        protected virtual void OnComparingResources(ItemEventArgs e)
        {
            if (ComparingResources != null)
                ComparingResources(this, e);

        }
        protected virtual void OnComparedResources(ItemEventArgs e)
        {
            if (ComparedResources != null)
                ComparedResources(this, e);

        }

        /// <summary>
        /// Occurs after dependencies have been compared
        /// </summary>
        public event EventHandler<ItemEventArgs> ComparedDependencies;

        /// <summary>
        /// Occurs before dependencies have been compared
        /// </summary>
        public event EventHandler<ItemEventArgs> ComparingDependencies;
        protected virtual void OnComparingDependencies(ItemEventArgs e)
        {
            if (ComparingDependencies != null)
                ComparingDependencies(this, e);

        }
        protected virtual void OnComparedDependencies(ItemEventArgs e)
        {
            if (ComparedDependencies != null)
                ComparedDependencies(this, e);

        }

        /// <summary>
        /// Occurs after an item has been post processed
        /// </summary>
        public event EventHandler<ItemEventArgs> PostProcessed;

        /// <summary>
        /// Occurs before an item is post processed. This event is cancellable
        /// </summary>
        public event EventHandler<ItemEventArgs> PostProcessing;
        protected virtual void OnPostProcessing(ItemEventArgs e)
        {
            if (PostProcessing != null)
                PostProcessing(this, e);

        }
        protected virtual void OnPostProcessed(ItemEventArgs e)
        {
            if (PostProcessed != null)
                PostProcessed(this, e);
        }

        /// <summary>
        /// Occurs after items have been compared
        /// </summary>
        public event EventHandler<ItemEventArgs> Compared;

        /// <summary>
        /// Occurs before items are compared. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> Comparing;
        protected virtual void OnComparing(ItemEventArgs e)
        {
            if (Comparing != null)
                Comparing(this, e);

        }
        protected virtual void OnCompared(ItemEventArgs e)
        {
            if (Compared != null)
                Compared(this, e);

        }

        /// <summary>
        /// Occurs after an item has been deserialized.
        /// </summary>
        public event EventHandler<ItemEventArgs> Deserialized;

        /// <summary>
        /// Occurs before an item has been deserialized. This event is cancellable.
        /// </summary>
        public event EventHandler<ItemEventArgs> Deserializing;
        protected virtual void OnDeserializing(ItemEventArgs e)
        {
            if (Deserializing != null)
                Deserializing(this, e);
        }
        protected virtual void OnDeserialized(ItemEventArgs e)
        {
            if (Deserialized != null)
                Deserialized(this, e);
        }

        /// <summary>
        /// Returns an empty list unless overridden, so FindSystemItem finds nothing for providers
        /// that do not supply their own items.
        /// </summary>
        public virtual List<SystemItem> AvailableSystemItems()
        {
            return new List<SystemItem>();
        }

        public virtual List<SystemItem> AvailableSystemItems(ItemIdentifier itemId)
        {
            return new List<SystemItem>();
        }

        /// <summary>
        /// Starts the search from the root items and returns the first match, or null.
        /// </summary>
        public virtual SystemItem FindSystemItem(string id)
        {
            List<SystemItem> items = AvailableSystemItems();
            return Find(items, id);
        }

        /// <summary>
        /// The incoming item is compared against a fresh Package of the same ItemId, with identity,
        /// status and bookkeeping members ignored. Any differences are recorded under the item's
        /// ItemId, and an empty collection means the two match on everything else.
        /// </summary>
        public virtual ItemConflictCollection HandleCompare(Item item)
        {
            var originalItem = item;
            var packagedItem = Package(item.ItemId);

            var compare = new CompareObjects();
            // The ignore list is one comma-separated string split into names, so every entry must
            // be spelled without spaces.
            compare.ElementsToIgnore.AddRange(
                    "Id,ParentId,Status,CourierFileName,ItemId,Dependencies,Resources,ContentTypeId,DataTypeNodeId,Provider"
                        .Split(','));

            var conflicts = new ItemConflictCollection();
            if (!compare.Compare(packagedItem, originalItem))
            {
                conflicts.Add(item.ItemId, compare.Differences);
            }

            return conflicts;
        }

        /// <summary>
        /// Returns an empty collection when the package step yields null, for example when
        /// Packaging is cancelled. A conflict entry is added only when the resource comparison
        /// finds at least one difference.
        /// </summary>
        public virtual ItemConflictCollection HandleCompareResources(Item item)
        {
            var originalItem = item;
            var packagedItem = Package(item.ItemId);

            var conflicts = new ItemConflictCollection();
            if (originalItem != null && packagedItem != null)
            {
                List<ItemConflict> compareResources =
                    originalItem.Resources.Compare(packagedItem.Resources);
                if (compareResources.Count > 0)
                {
                    conflicts.Add(item.ItemId, compareResources);
                }
            }
            return conflicts;
        }

        [Obsolete("This is no longer used and will be removed in future versions")]
        public virtual ItemConflictCollection HandleCompareDependencies(Item item)
        {
            // Mirrors HandleCompareResources but compares the Dependencies collections.
            var originalItem = item;
            var packagedItem = Package(item.ItemId);

            var conflicts = new ItemConflictCollection();
            if (originalItem != null && packagedItem != null)
            {
                List<ItemConflict> compareResources =
                    originalItem.Dependencies.Compare(packagedItem.Dependencies);
                if (compareResources.Count > 0)
                {
                    conflicts.Add(item.ItemId, compareResources);
                }
            }
            return conflicts;
        }

        [Obsolete("This doesnt do anything at all since HandleDependencies is obsoleted and has never been implemented, dependencies should be included in the Package method")]
        public virtual Item HandleDependencies(Item item)
        {
            //This is obsoleted and never implemented, just returning the same item here
            return item;
        }

        /// <summary>
        /// Walks by index so that the resource returned by PackageResource, which may be a new
        /// instance, is stored back in the same slot.
        /// </summary>
        public virtual Item HandlePackageResourceCollection(Item item)
        {
            for (int i = 0; i < item.Resources.Count; i++)
            {
                item.Resources[i] = PackageResource(item.ItemId, item.Resources[i]);
            }
            return item;
        }

        /// <summary>
        /// Packages the resource with a fixed string constant as its argument and returns the same
        /// instance.
        /// </summary>
        public virtual Resource HandlePackageResource(ItemIdentifier itemId, Resource resource)
        {
            const string resoucePlaceHolder = "s";
            resource.Package(resoucePlaceHolder);
            return resource;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), Obsolete("This is not used for anything and performs no operation, it will be removed in future versions")]
        public virtual Resource HandlePackageVirtualResource(ItemIdentifier itemId, Resource resource)
        {
            return resource;
        }

        /// <summary>
        /// Walks by index so that the result of ExtractResource for each entry replaces the
        /// original in the collection.
        /// </summary>
        public virtual Item HandleExtractResourceCollection(Item item)
        {
            for (int i = 0; i < item.Resources.Count; i++)
            {
                item.Resources[i] = ExtractResource(item, item.Resources[i]);
            }
            return item;
        }

        /// <summary>
        /// Extracts the resource with the fixed path "/" and returns the same instance.
        /// </summary>
        public virtual Resource HandleExtractResource(Item item, Resource resource)
        {
            const string resoucePath = "/";
            resource.Extract(resoucePath);
            return resource;
        }

        /// <summary>
        /// Returns the resource unchanged unless a subclass overrides it.
        /// </summary>
        public virtual Resource HandleExtractVirtualResource(Item item, Resource resource)
        {
            return resource;
        }

        [Obsolete("Use the HandleDeserialize method with a stream instead")]
        public abstract Item HandleDeserialize(ItemIdentifier id, byte[] byteArray);
        /// <summary>
        /// Reads from the stream's current position. The public Deserialize rewinds seekable
        /// streams before calling this.
        /// </summary>
        public virtual Item HandleDeserialize(ItemIdentifier id, Stream stream)
        {
            return HandleDeserialize(id, ReadFully(stream));
        }
        /// <summary>
        /// Copies the remaining bytes of the stream into a memory buffer and returns them as an
        /// array. The input stream is not disposed here.
        /// </summary>
        static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Returns the item unchanged, so PostProcess leaves it Extracted unless a subclass sets
        /// NeedPostProcessing.
        /// </summary>
        public virtual Item HandlePostProcess(Item item)
        {
            return item;
        }
        /// <summary>
        /// Called by Package. Returning null makes Package return null.
        /// </summary>
        public abstract Item HandlePack(ItemIdentifier id);
        /// <summary>
        /// Called by Extract after the item is marked Extracted. Any exception it throws reaches
        /// callers wrapped in an ApplicationException.
        /// </summary>
        public abstract Item HandleExtract(Item item);
    }
}
