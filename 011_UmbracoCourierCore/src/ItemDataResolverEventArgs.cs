using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Event arguments for item events sent out by a data resolver provider
    /// </summary>
    public class ItemDataResolverEventArgs : ItemEventArgs
    {
        /// <summary>
        /// The item and identifier go to the base. The event kind and the sending provider are
        /// fixed here and cannot be changed by handlers.
        /// </summary>
        public ItemDataResolverEventArgs(ItemIdentifier itemId, Item item, ItemEvent itemEvent, ItemDataResolverProvider provider)
            : base(itemId, item)
        {
            ItemEvent = itemEvent;
            Provider = provider;
        }


        /// <summary>
        /// The event action (before import , after import, e.t.c.) of the processed item
        /// </summary>
        public ItemEvent ItemEvent { get; private set; }

        /// <summary>
        /// The data resolver provider sending the event
        /// </summary>
        public ItemDataResolverProvider Provider { get; private set; }

    }
}
