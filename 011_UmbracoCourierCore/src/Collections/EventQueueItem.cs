/*
 * Describes one queued event (its alias, target item, queue, string parameters, position and
 * session) as a struct whose identity rests only on UniqueKey, so two items with equal keys are
 * equal whatever their other fields hold.
 */
using System;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Collections
{
    public struct EventQueueItem
    {
        public string UniqueKey { get; set; }
        public string EventAlias { get; set; }
        public ItemIdentifier ItemId { get; set; }
        public string QueueAlias { get; set; }
        public SerializableDictionary<string, string> Parameters { get; set; }
        public int Index { get; set; }
        public string SessionKey { get; set; }

        public bool Equals(EventQueueItem other)
        {
            return string.Equals(UniqueKey, other.UniqueKey);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is EventQueueItem && Equals((EventQueueItem)obj);
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, which agrees with Equals, since string.Equals treats two
            // null keys as equal.
            return UniqueKey != null ? UniqueKey.GetHashCode() : 0;
        }
    }
}
