/*
 * Wraps an ItemIdentifier with a type, a name, a level, a maximum dependency level and processed
 * and skipped flags, all as plain settable properties.
 */
using Umbraco.Courier.Core.Enums;


namespace Umbraco.Courier.Core
{
    public class QueuedItemIdentifier 
    {
        /// <summary>
        /// Leaves every property at its type default, so MaxDependencyLevel is 0 here, unlike the
        /// int.MaxValue the other constructors set.
        /// </summary>
        public QueuedItemIdentifier()
        { }

        /// <summary>
        /// Behaves like the two-argument constructor with ItemType.Item.
        /// </summary>
        public QueuedItemIdentifier(ItemIdentifier itemId)
        {
            this.ItemId = itemId;
            this.ItemType = Enums.ItemType.Item;
            this.MaxDependencyLevel = int.MaxValue;
            this.Level = 0;
        }

        public QueuedItemIdentifier(ItemIdentifier itemId, ItemType itemType)
        {
            this.ItemId =itemId;
            this.ItemType = itemType;
            this.MaxDependencyLevel = int.MaxValue;
            this.Level=0;
        }
        
        public ItemIdentifier ItemId { get; set; }

        public bool Processed { get; set; }
        public bool Skipped { get; set; }
        public ItemType ItemType { get; set; }
        public int Level { get; set; }
        public int MaxDependencyLevel { get; set; }
        public string Name { get; set; }
       
    }
}
