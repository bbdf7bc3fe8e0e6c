/*
 * Keeps event entries in memory under a key built from the event alias, the item identifier text
 * and the queue alias, so a second entry with the same three values is refused. Reads and clears
 * filter by queue alias and usually session key, and reads return entries sorted by Index. The
 * session key is not part of the key, so two sessions cannot queue the same event for the same
 * item in one queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Courier.Core.Collections
{
    public class EventManagerQueue
    {
        private readonly IDictionary<string, EventQueueItem> _collection;

        public EventManagerQueue()
        {
            _collection = new Dictionary<string, EventQueueItem>();
        }

        public int Count { get { return _collection.Count; } }

        /// <summary>
        /// Returns true only when a new entry is stored; on an existing key it returns false and
        /// keeps the earlier entry, with its session, parameters and index.
        /// </summary>
        public bool Add(string sessionKey, string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters, string queueAlias, int index)
        {
            // A null item id still yields a key, so every null-item entry for one event and queue
            // shares one slot.
            var identifier = "null";
            if (itemId != null)
            {
                identifier = itemId.ToString();
            }

            var uniqueKey = eventAlias + identifier + queueAlias;
            if (!_collection.ContainsKey(uniqueKey))
            {
                var item = new EventQueueItem()
                    {
                        SessionKey = sessionKey,
                        EventAlias = eventAlias,
                        ItemId = itemId,
                        QueueAlias = queueAlias,
                        UniqueKey = uniqueKey,
                        Parameters = parameters,
                        Index = index
                    };
                _collection.Add(uniqueKey, item);
                return true;
            }
            return false;
        }


        public bool Add(string sessionKey, string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters, string queueAlias)
        {
            // The index defaults to the current count, so entries added this way sort after
            // earlier ones, e.g. the fourth entry gets index 3.
            return Add(sessionKey, eventAlias, itemId, parameters, queueAlias, _collection.Count);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public List<EventQueueItem> GetQueue(string sessionKey, string queueAlias)
        {
            // Builds a new list on each call, so changes to the queue afterwards do not alter a
            // list already returned.
            var queue = (from e in _collection.Values where e.QueueAlias == queueAlias && e.SessionKey == sessionKey
                         orderby e.Index select e).ToList();
            return queue;
        }

        public List<EventQueueItem> GetQueue(string queueAlias)
        {
            // Spans every session that used this queue alias.
            var queue = (from e in _collection.Values
                         where e.QueueAlias == queueAlias 
                         orderby e.Index
                         select e).ToList();
            return queue;
        }

        public void Clear(string sessionKey, string queueAlias)
        {

            // The matches are copied to a list first, because removing from a Dictionary while
            // enumerating it throws.
            var items = (from e in _collection where e.Value.QueueAlias == queueAlias && e.Value.SessionKey == sessionKey select e).ToList();
            foreach (var item in items)
            {
                _collection.Remove(item.Key);
            }
        }
    }
}
