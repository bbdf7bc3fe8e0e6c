/*
 * A generic key/value cache whose entries expire after a set time, either fixed from insertion or
 * renewed on every read. All dictionary access goes through contentLock. Expired entries are
 * removed lazily, when Get finds them, and also periodically, when the base class's cleanup thread
 * calls RemoveExpiredItems.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Core.Application.Caching
{
    public class Cache<TKey, TValue> : BaseCache where TValue : class
    {
        private Dictionary<TKey, CacheItem<TValue>> content;
        private object contentLock;

        public Cache()
        {
            content = new Dictionary<TKey, CacheItem<TValue>>();
            contentLock = new object();
        }

        /// <summary>
        /// Replaces any existing entry for the key. The expiry clock starts when the CacheItem is
        /// built, before the lock is taken.
        /// </summary>
        public void Set(TKey key, TValue item, ExpirationType expirationType, TimeSpan expirationTime)
        {
            var cacheItem = new CacheItem<TValue>(item, expirationType, expirationTime);
            lock (contentLock)
            {
                content[key] = cacheItem;
            }
        }

        // Easier to have this - for when we know that the value exists
        public TValue this[TKey key]
        {
            get { return Get(key); }
        }

        public TValue Get(TKey key)
        {
            // This lookup runs under contentLock, as Set, Remove and Flush change the
            // dictionary under the lock.
            CacheItem<TValue> cacheItem;
            lock (contentLock)
            {
                cacheItem = GetCacheItem(key);
            }
            // A missing key, an expired entry and a stored null value all return null, so a caller
            // can't tell them apart. Remove takes the lock again on its own.
            if (cacheItem == null || cacheItem.IsExpired())
            {
                Remove(key);
                return null;
            }
            return GetValue(cacheItem);
        }

        protected override void RemoveExpiredItems()
        {
            // Keys are gathered first because a Dictionary can't be changed while it is being
            // enumerated. Each Remove then locks separately.
            IList<TKey> itemsToRemove = GetItemsToRemove();
            foreach (var key in itemsToRemove)
            {
                Remove(key);
            }
        }

        private IList<TKey> GetItemsToRemove()
        {
            IList<TKey> itemsToRemove = new List<TKey>();
            CacheItem<TValue> cacheItem;
            lock(contentLock)
            {
                foreach(var kvp in content)
                {
                    cacheItem = GetCacheItem(kvp.Key);
                    if (cacheItem == null || cacheItem.IsExpired())
                    {
                        itemsToRemove.Add(kvp.Key);
                    }
                }
            }
            return itemsToRemove;
        }

        /// <summary>
        /// Callers must hold contentLock, because Dictionary reads aren't safe while another thread
        /// writes.
        /// </summary>
        private CacheItem<TValue> GetCacheItem(TKey key)
        {
            CacheItem<TValue> cacheItem;
            if (content.TryGetValue(key, out cacheItem)) return cacheItem;
            return null;
        }
        
        public void Remove(TKey key)
        {
            lock (contentLock)
            {
                content.Remove(key);
            }
        }

        private TValue GetValue(CacheItem<TValue> cacheItem)
        {
            // Each successful Get pushes a sliding item's expiry forward, so a sliding entry that
            // is read often enough never expires.
            cacheItem.ExtendExpirationIfSliding();
            return cacheItem.Value;
        }
    
        public void Flush()
        {
            lock (contentLock)
            {
                content.Clear();
            }
        }
    }
}
