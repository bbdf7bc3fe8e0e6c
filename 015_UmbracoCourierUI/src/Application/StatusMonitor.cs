/*
 * Collects progress messages for packaging and extraction runs into one static list that every
 * monitor shares. Each entry is tagged with its monitor's id, so a polling page can read back one
 * run's lines. A StatusMonitor is built around either a packaging manager or an extraction
 * manager. It subscribes to that manager's events and, through ItemProviderStatusMonitor, to every
 * item provider's events, and turns each event into a timestamped line. Readers call the static
 * GetStatus or GetStatusItems, which take a locked snapshot and return the newest lines first.
 * Dispose writes an end line and a "#0" marker, then detaches all handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ExtensionMethods;


namespace Umbraco.Courier.UI.Application
{
    /// <summary>
    /// One recorded line; the constructor sets only the id and the message text.
    /// </summary>
    public class StatusItem
    {
        public string Id;
        public DateTime DateTime;
        public ItemIdentifier ItemId;
        public string Message;

        public StatusItem(string id, string message)
        {
            Id = id;
            Message = message;
        }

    }

    public class StatusMonitor : IDisposable
    {
        private readonly PackagingManager _packagingManager;
        private readonly string _id;
        private readonly ExtractionManager _extractionManager;

        /// <summary>
        /// Shared by all monitors and all requests and created on first use; every access in this
        /// class goes through _statusLock.
        /// </summary>
        private static List<StatusItem> _statusList;
        private static List<StatusItem> StatusList { get { return _statusList ?? (_statusList = new List<StatusItem>()); } }
        private static readonly object _statusLock = new object();

        /// <summary>
        /// Copies the matching entries to an array while holding the lock, so callers can enumerate
        /// them while other threads keep appending.
        /// </summary>
        private static StatusItem[] GetStatusSnapshot(string id)
        {
            lock (_statusLock)
            {
                return StatusList.Where(sl => sl.Id == id).ToArray();
            }
        }

        /// <summary>
        /// One relay per item provider, created in Initialize and disposed in Dispose.
        /// </summary>
        private readonly List<ItemProviderStatusMonitor> _itemProviderMonitors = new List<ItemProviderStatusMonitor>();

        /// <summary>
        /// Example: 50 entries for the id and maxLines 40 skip the oldest 10 and return the other
        /// 40, newest first. With only 5 entries, Math.Max keeps the skip at 0 and all 5 come back.
        /// An id with no entries yields the single line "No status found".
        /// </summary>
        public static string[] GetStatus(int maxLines, string id)
        {
            var status = GetStatusSnapshot(id);

            if (status != null && status.Count() > 0)
            {
                return
                    status.Skip(Math.Max(0, status.Count() - maxLines))
                          .Reverse()
                          .Select(s => s.Message)
                          .ToArray();
            }
            return new[] { "No status found" };
        }

        /// <summary>
        /// Same selection and order as GetStatus but returns whole items; the placeholder for no
        /// entries has an empty id.
        /// </summary>
        public static StatusItem[] GetStatusItems(int maxLines, string id)
        {
            var status = GetStatusSnapshot(id);

            var emptyStatus = new StatusItem("", "No status found");

            if (status != null && status.Count() > 0)
            {
                return
                    status.Skip(Math.Max(0, status.Count() - maxLines))
                          .Reverse()
                          .ToArray();
            }
            return new[] { emptyStatus };
        }

        /// <summary>
        /// Only the packaging manager is set, so Initialize subscribes to packaging events and
        /// skips the extraction branch; the other constructor does the reverse.
        /// </summary>
        public StatusMonitor(PackagingManager packagingManager, string id)
        {
            _packagingManager = packagingManager;
            _id = id;
            Initialize();
        }

        public StatusMonitor(ExtractionManager extractionManager, string id)
        {
            _extractionManager = extractionManager;
            _id = id;
            Initialize();
        }

        /// <summary>
        /// Clearing removes the entries of every id, not only this monitor's, before the first
        /// "Please wait...." line is written under this id.
        /// </summary>
        private void Initialize()
        {
            lock (_statusLock)
                StatusList.Clear();
            AddStatus("Please wait....");

            if (_packagingManager != null)
            {
                _packagingManager.AddingItem += PackagingManagerAddingItem;
                _packagingManager.PackagingItem += PackagingManagerPackagingItem;
            }

            if (_extractionManager != null)
            {
                _extractionManager.PostProcessingItem += ExtractionManagerPostProcessingItem;
            }

            // Each provider returned here gets its own relay, so item-level events from any
            // provider are recorded under this monitor's id.
            var providers = ProviderModel.ItemProviderCollection.Instance.GetProviders();

            foreach (var provider in providers)
                MonitorItemProvider(provider);
        }

        private void ExtractionManagerPostProcessingItem(object sender, ItemEventArgs e)
        {
            AddItemStatus("Post processing", e);
        }

        private void ExtractionManagerExtractingItemResources(object sender, ItemEventArgs e)
        {
            AddItemStatus("Extracting Resources", e);
        }

        private void ExtractionManagerExtractedItem(object sender, ItemEventArgs e)
        {
            AddItemStatus("Extracting", e);
        }

        private void MonitorItemProvider(ItemProvider itemProvider)
        {
            _itemProviderMonitors.Add(new ItemProviderStatusMonitor(itemProvider, this));
        }

        /// <summary>
        /// AddStatus timestamps the end line, but the "#0" marker is added raw. As the newest
        /// entry, the marker comes first in GetStatus, and the status page detects it and strips
        /// it.
        /// </summary>
        public void Dispose()
        {
            AddStatus("Packaging [END]");
            lock (_statusLock)
                StatusList.Add(new StatusItem(_id, "#0"));
            if (_packagingManager != null)
            {
                _packagingManager.AddingItem -= PackagingManagerAddingItem;
                _packagingManager.PackagingItem -= PackagingManagerPackagingItem;
            }

            if (_extractionManager != null)
            {
                _extractionManager.ExtractingItem -= ExtractionManagerExtractedItem;
                _extractionManager.ExtractingItemResources -= ExtractionManagerExtractingItemResources;
                _extractionManager.PostProcessingItem -= ExtractionManagerPostProcessingItem;
            }

            foreach (var monitor in _itemProviderMonitors)
                monitor.Dispose();
        }

        /// <summary>
        /// Records nothing when the item name cannot be read. Example: action "Packaging", provider
        /// "Documents" and item "Home" give "Packaging [Documents]: Home". A null provider name
        /// formats as empty brackets.
        /// </summary>
        internal void AddItemStatus(string action, ItemEventArgs e)
        {
            var providerName = e.IfNotNull(e2 => e2.Item.IfNotNull(i => i.Provider.IfNotNull(p => p.Name)));
            var itemName = e.IfNotNull(e2 => e2.Item.IfNotNull(i => i.Name));


            if (itemName != null)
                AddStatus(String.Format("{0} [{1}]: {2}", action, providerName, itemName));
        }

        /// <summary>
        /// Null paths concatenate as empty text. Example: resource "logo.png" with both paths
        /// "/media/logo.png" gives "ExtractingResource: logo.png [/media/logo.png --&gt;
        /// /media/logo.png]".
        /// </summary>
        internal void AddItemStatus(string action, ResourceEventArgs e)
        {
            var input = e.IfNotNull(e2 => e2.Resource.IfNotNull(i => i.PackageFromPath));
            var output = e.IfNotNull(e2 => e2.Resource.IfNotNull(i => i.ExtractToPath));
            var itemName = e.IfNotNull(e2 => e2.Resource.IfNotNull(i => i.Name));
            var route = input + " --> " + output;
            if (itemName != null)
                AddStatus(String.Format("{0}: {2} [{1}]", action, route, itemName));
        }

        /// <summary>
        /// Prefixes the local time to hundredths of a second, e.g. "14:03:07.25: Please wait....".
        /// </summary>
        internal void AddStatus(string message)
        {
            lock (_statusLock)
                StatusList.Add(new StatusItem(_id, DateTime.Now.ToString("HH:mm:ss.ff") + ": " + message));
        }



        private void PackagingManagerAddingItem(object sender, ItemEventArgs e)
        {
            AddItemStatus("Adding", e);
        }

        private void PackagingManagerPackagingItem(object sender, ItemEventArgs e)
        {
            AddItemStatus("Packaging", e);
        }
    }
}
