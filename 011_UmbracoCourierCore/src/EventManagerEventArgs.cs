using System.ComponentModel;
using System.Web;
using Umbraco.Core.Models;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Argument object that is used in the EventManager
    /// </summary>
    public class EventManagerEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The event alias.
        /// </summary>
        /// <value>The event alias.</value>
        public string EventAlias { get; private set; }

        /// <summary>
        /// The identifier of the item the event applies to
        /// </summary>
        ///
        /// <value>An item identifier</value>
        public ItemIdentifier ItemId { get; private set; }

        /// <summary>
        /// Event args constructor
        /// </summary>
        /// <param name="eventAlias">An event alias that is specific to an implementation</param>
        /// <param name="itemId">The identifier of the applicable item</param>
        public EventManagerEventArgs(string eventAlias, ItemIdentifier itemId)
        {
            // Both values are set once here and the private setters keep them fixed for handlers.
            // Cancel, inherited from CancelEventArgs, stays writable so a handler can stop the
            // event.
            EventAlias = eventAlias;
            ItemId = itemId;
        }
    }
}
