/*
 * Cancellable event arguments carrying an item identifier and, optionally, the item itself. The
 * one-argument constructor leaves Item null.
 */
using System.ComponentModel;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Base wrapper for events for an item
    /// </summary>
    public class ItemEventArgs : CancelEventArgs
    {
        public ItemEventArgs(ItemIdentifier itemId, Item item)
        {
            ItemId = itemId;
            Item = item;
        }

        public ItemEventArgs(ItemIdentifier itemId) : this(itemId, null) { }

        public Item Item { get; set; }
        public ItemIdentifier ItemId { get; set; }
    }
}
