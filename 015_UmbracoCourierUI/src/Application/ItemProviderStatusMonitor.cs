/*
 * Relays progress events from one item provider into a status monitor as timestamped text lines.
 * The constructor subscribes a handler to each of eleven provider events, and Dispose removes the
 * same eleven, so an instance must be disposed to detach it from the provider. Each handler that
 * records something passes a fixed action label and the event arguments to the monitor's
 * AddItemStatus. The argument type decides which overload runs. StatusMonitor creates and disposes
 * these instances, one per registered item provider.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.UI.Application
{
    public class ItemProviderStatusMonitor : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can detach the exact handlers the constructor attached.
        /// </summary>
        private readonly ItemProvider _instance;
        /// <summary>
        /// Receives every recorded line under its own id; the monitor owns this object and disposes
        /// it.
        /// </summary>
        private readonly StatusMonitor _monitor;

        /// <summary>
        /// Subscribes at once, so events the provider raises from here until Dispose are recorded.
        /// </summary>
        public ItemProviderStatusMonitor(ItemProvider instance, StatusMonitor monitor)
        {
            _instance = instance;
            _monitor = monitor;

            _instance.Comparing += InstanceComparing;
            _instance.ComparingDependencies += InstanceComparingDependencies;
            _instance.ComparingResources += InstanceComparingResources;
            _instance.Deserializing += InstanceDeserializing;
            _instance.Extracting += InstanceExtracting;
            _instance.ExtractingResource += InstanceExtractingResource;
            _instance.ExtractingResourceCollection += InstanceExtractingResourceCollection;
            _instance.Packaging += InstancePackaging;
            _instance.PackagingResource += InstancePackagingResource;
            _instance.PackagingResourceCollection += InstancePackagingResourceCollection;
            _instance.PostProcessing += InstancePostProcessing;
        }

        /// <summary>
        /// Must mirror the constructor's subscriptions; a handler left attached keeps this object
        /// and its monitor reachable from the provider and keeps writing lines under the monitor's
        /// id.
        /// </summary>
        public void Dispose()
        {
            _instance.Comparing -= InstanceComparing;
            _instance.ComparingDependencies -= InstanceComparingDependencies;
            _instance.ComparingResources -= InstanceComparingResources;
            _instance.Deserializing -= InstanceDeserializing;
            _instance.Extracting -= InstanceExtracting;
            _instance.ExtractingResource -= InstanceExtractingResource;
            _instance.ExtractingResourceCollection -= InstanceExtractingResourceCollection;
            _instance.Packaging -= InstancePackaging;
            _instance.PackagingResource -= InstancePackagingResource;
            _instance.PackagingResourceCollection -= InstancePackagingResourceCollection;
            _instance.PostProcessing -= InstancePostProcessing;
        }

        private void InstancePostProcessing(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("PostProcessing", e);
        }

        private void InstancePackagingResourceCollection(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("PackagingResource", e);
        }

        /// <summary>
        /// Resource events go to the overload that formats the package-from and extract-to paths
        /// rather than a provider name.
        /// </summary>
        private void InstancePackagingResource(object sender, ResourceEventArgs e)
        {
            _monitor.AddItemStatus("PackagingResource", e);
        }

        private void InstancePackaging(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("Packaging", e);
        }

        private void InstanceExtractingResourceCollection(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("ExtractingResourceCollection", e);
        }

        private void InstanceExtractingResource(object sender, ResourceEventArgs e)
        {
            _monitor.AddItemStatus("ExtractingResource", e);
        }

        private void InstanceExtracting(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("Extracting", e);
        }

        private void InstanceDeserializing(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("Deserializing", e);
        }

        private void InstanceComparingResources(object sender, ItemEventArgs e)
        {
            
        }

        private void InstanceComparingDependencies(object sender, ItemEventArgs e)
        {
           
        }

        private void InstanceComparing(object sender, ItemEventArgs e)
        {
            _monitor.AddItemStatus("Comparing", e);
        }
    }
}
