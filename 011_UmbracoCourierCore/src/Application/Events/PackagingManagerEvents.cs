/*
 * Publishes static before/after event pairs for packaging: adding an item, packaging an item, its
 * single resources and its resource collection, the packaging run, and completion. Each notify
 * method maps its done flag onto its pair, raising the -ing event when false and the -ed event
 * when true. A caller brackets each stage with two calls that share one argument object.
 */
using System;
using Umbraco.Courier.Core.ExtensionMethods;

namespace Umbraco.Courier.Core.Application.Events
{
    public static class PackagingManagerEvents
    {
        /// <summary>
        /// Adding and packaging items carry ItemEventArgs; the single-resource pair below uses
        /// ResourceEventArgs, while the collection pair uses ItemEventArgs again.
        /// </summary>
        public static event EventHandler<ItemEventArgs> AddingItem;
        public static event EventHandler<ItemEventArgs> AddedItem;
        internal static void notifyAdd(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                AddingItem.Raise(sender, ie);
            else
                AddedItem.Raise(sender, ie);
        }

        public static event EventHandler<ItemEventArgs> PackagedItem;
        public static event EventHandler<ItemEventArgs> PackagingItem;
        internal static void notifyPackageItem(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                PackagingItem.Raise(sender, ie);
            else
                PackagedItem.Raise(sender, ie);
        }

        public static event EventHandler<ResourceEventArgs> PackagedItemResource;
        public static event EventHandler<ResourceEventArgs> PackagingItemResource;
        /// <summary>
        /// Declaration order puts the -ed event first, but the branch still raises
        /// PackagingItemResource on false and PackagedItemResource on true.
        /// </summary>
        internal static void notifyPackageItemResource(object sender, ResourceEventArgs ie, bool done)
        {
            if (!done)
                PackagingItemResource.Raise(sender, ie);
            else
                PackagedItemResource.Raise(sender, ie);
        }

        public static event EventHandler<ItemEventArgs> PackagedItemResourceCollection;
        public static event EventHandler<ItemEventArgs> PackagingItemResourceCollection;
        internal static void notifyPackageItemResourceCollection(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                PackagingItemResourceCollection.Raise(sender, ie);
            else
                PackagedItemResourceCollection.Raise(sender, ie);
        }

        /// <summary>
        /// Completing/Completed and Packaging/Packaged share PackagingEventArgs, so one handler
        /// method can be attached to both pairs.
        /// </summary>
        public static event EventHandler<PackagingEventArgs> Completed;
        public static event EventHandler<PackagingEventArgs> Completing;
        internal static void notifyComplete(object sender, PackagingEventArgs ie, bool done)
        {
            if (!done)
                Completing.Raise(sender, ie);
            else
                Completed.Raise(sender, ie);
        }

        public static event EventHandler<PackagingEventArgs> Packaged;
        public static event EventHandler<PackagingEventArgs> Packaging;
        internal static void notifyPackage(object sender, PackagingEventArgs ie, bool done)
        {
            if (!done)
                Packaging.Raise(sender, ie);
            else
                Packaged.Raise(sender, ie);
        }

    }
}
