using System.Collections;
using System.Collections.Generic;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Queue item used during RE-SYNC pull comparison
    /// </summary>
    public class QueueItem : ItemIdentifier
    {
        /// <summary>
        /// Queue item
        /// </summary>
        /// <param name="item"></param>
        public QueueItem(ItemIdentifier item)
            : base()
        {
            // Children is created before anything else, so a new entry never has a null collection
            // and callers can add to it straight away.
            this.Children = new QueueItemCollection();
            this.IsProcessed = false;
            // Only Id and ProviderId are copied from the given identifier; a null item throws
            // here.
            this.Id = item.Id;
            this.ProviderId = item.ProviderId;
        }

        /// <summary>
        /// Queue item
        /// </summary>
        public QueueItem()
            : base()
        {
            // IsCircular, IsDependency and IsProcessed keep their default of false in this
            // constructor too.
            this.Children = new QueueItemCollection();
        }

        /// <summary>
        /// Collection of queue item children
        /// </summary>
        public QueueItemCollection Children { get; set; }

        /// <summary>
        /// Indicates whther this is a circular dependency
        /// </summary>
        public bool IsCircular { get; set; }

        /// <summary>
        /// Indicates whether this is set as a dependency and not as a package item
        /// </summary>
        public bool IsDependency { get; set; }
        
        /// <summary>
        /// Indicates whether this item has been processed
        /// </summary>
        public bool IsProcessed { get; set; }
    }
}
