/*
 * Turns a failure to package an item into an exception that keeps the item identifier and provider
 * for handlers upstream, with a message naming the item when the provider can still load it.
 */
using System;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Exceptions
{
    [Obsolete("This is no longer used and will be removed from the codebase")]
    public class PackageException : Exception
    {
        public ItemIdentifier ItemId { get; set; }

        public ItemProvider Provider { get; set; }

        public PackageException(ItemIdentifier itemId, ItemProvider provider, Exception exception)
            : base(CreateMessage(provider, itemId), exception)
        {
            // Set some additional information if we can so it can be handled upstream
            ItemId = itemId;
            Provider = provider;
        }

        /// <summary>
        /// Runs inside the base constructor call, so a null provider or itemId throws
        /// ArgumentNullException before any PackageException exists.
        /// </summary>
        private static string CreateMessage(ItemProvider provider, ItemIdentifier itemId)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (itemId == null)
                throw new ArgumentNullException("itemId");

            // Packaging the item again may itself throw; that error is logged and swallowed so
            // building the message cannot fail.
            try
            {
                var item = provider.Package(itemId);
                if (item != null)
                {
                    return string.Format("Unable to package item '{0}' from provider '{1}'", item.Name, provider.Name);
                }
            }
            catch (Exception ex)
            {
                // if an exception is thrown trying to get the item then it must not exist.
                CourierLogHelper.Error<PackageException>("An error occurred in PackageException", ex);
            }

            // Reached when Package returned null or threw, so the raw id is used in place of the
            // item name.
            return string.Format("Unable to load item with id '{0}' from provider '{1}'", itemId.Id, provider.Name);
        }
    }
}
