using System;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core.Notifier
{
    /// <summary>
    /// Static event hub for packaging. Each Notify method raises the "-ing" event when done is
    /// false and the "-ed" event when done is true, so callers invoke it twice around the same step
    /// with the same args.
    /// </summary>
    public static class PackagingManagerEvents
    {
        #region Events

        /// <summary>
        /// Occurs when [item added].
        /// </summary>
        public static event EventHandler<ItemEventArgs> AddingItem;
        /// <summary>
        /// Raised after an item has been added; pairs with AddingItem through NotifyAdd.
        /// </summary>
        public static event EventHandler<ItemEventArgs> AddedItem;

        /// <summary>
        /// Notifies the add.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <param name="sender"></param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        internal static void NotifyAdd(object sender, ItemEventArgs ie, bool done)
        {
            // Raise is an extension method from Common.Extensions, so the call is made on the
            // event field directly even when nothing has subscribed.
            if (!done)
                AddingItem.Raise(sender, ie);
            else
                AddedItem.Raise(sender, ie);
        }

        /// <summary>
        /// Occurs when [item packaged].
        /// </summary>
        public static event EventHandler<ItemEventArgs> PackagedItem;
        /// <summary>
        /// Raised before an item is packaged; PackagedItem is its counterpart once done is true.
        /// </summary>
        public static event EventHandler<ItemEventArgs> PackagingItem;

        /// <summary>
        /// NotifyPackage.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <param name="sender"></param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        internal static void NotifyPackageItem(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                PackagingItem.Raise(sender, ie);
            else
                PackagedItem.Raise(sender, ie);
        }

        /// <summary>
        /// Occurs when [resource packaged].
        /// </summary>
        public static event EventHandler<ResourceEventArgs> PackagedItemResource;
        /// <summary>
        /// Raised before a single resource is packaged; PackagedItemResource follows once done is
        /// true.
        /// </summary>
        public static event EventHandler<ResourceEventArgs> PackagingItemResource;

       
            /// <summary>
        /// Notifies the package resource.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <param name="sender"></param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        internal static void NotifyPackageItemResource(object sender, ResourceEventArgs ie, bool done)
        {
            if (!done)
                PackagingItemResource.Raise(sender, ie);
            else
                PackagedItemResource.Raise(sender, ie);
        }


        /// <summary>
        /// Occurs when [resource collection packaged].
        /// </summary>
        public static event EventHandler<ItemEventArgs> PackagedItemResourceCollection;

        /// <summary>
        /// Raised before the resource collection of an item is packaged; it carries ItemEventArgs,
        /// not ResourceEventArgs, because it concerns the whole item.
        /// </summary>
        public static event EventHandler<ItemEventArgs> PackagingItemResourceCollection;

        /// <summary>
        /// Notifies the package resource collection.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <param name="sender"></param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        internal static void NotifyPackageItemResourceCollection(object sender, ItemEventArgs ie, bool done)
        {
            if (!done)
                PackagingItemResourceCollection.Raise(sender, ie);
            else
                PackagedItemResourceCollection.Raise(sender, ie);
        }


        /// <summary>
        /// Occurs when [package complete].
        /// </summary>
        public static event EventHandler<PackagingEventArgs> Completed;

        /// <summary>
        /// Raised before completion; Completed follows when NotifyComplete is called with done set
        /// to true.
        /// </summary>
        public static event EventHandler<PackagingEventArgs> Completing;

        /// <summary>
        /// Notifies the complete.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <param name="sender"></param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        internal static void NotifyComplete(object sender, PackagingEventArgs ie, bool done)
        {
            if (!done)
                Completing.Raise(sender, ie);
            else
                Completed.Raise(sender, ie);
        }

        /// <summary>
        /// Occurs when [packaging complete].
        /// </summary>
        public static event EventHandler<PackagingEventArgs> Packaged;

        /// <summary>
        /// Raised before the whole package is built; Packaged follows once done is true.
        /// </summary>
        public static event EventHandler<PackagingEventArgs> Packaging;

        /// <summary>
        /// Notifies the package.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <param name="sender"></param>
        /// <param name="done">if set to <c>true</c> [done].</param>
        internal static void NotifyPackage(object sender, PackagingEventArgs ie, bool done)
        {
            if (!done)
                Packaging.Raise(sender, ie);
            else
                Packaged.Raise(sender, ie);
        }

        #endregion
    }
}
