/*
 * Wraps MemoryCache.Default with sliding-expiry entries. Lookups are checked again under a lock
 * the caller supplies, so concurrent misses on one key run the factory once, provided all callers
 * pass the same lock object.
 */
using System;
using System.Runtime.Caching;

namespace Umbraco.Courier.Core.Services
{
    /// <summary>
    /// Runtime cache of the engine (graphs, items) with sliding expiry.
    /// </summary>
    public static class Caching
    {
        private static MemoryCache Cache
        {
            get { return MemoryCache.Default; }
        }

        public static T GetCacheItem<T>(string key, object syncLock, TimeSpan timeout, Func<T> getItem)
        {
            var cached = Cache.Get(key);
            // A value of another type stored under the key counts as a miss and is recomputed and
            // overwritten. Null results are not cached, so they are recomputed on every call.
            if (cached is T) return (T)cached;
            lock (syncLock)
            {
                cached = Cache.Get(key);
                if (cached is T) return (T)cached;
                var item = getItem();
                if (item != null)
                    Cache.Set(key, item, new CacheItemPolicy { SlidingExpiration = timeout });
                return item;
            }
        }

        public static void ClearCacheItem(string key)
        {
            Cache.Remove(key);
        }

        public static void Add(string key, object value, TimeSpan timeout, object syncLock)
        {
            if (value == null) return;
            lock (syncLock)
            {
                Cache.Set(key, value, new CacheItemPolicy { SlidingExpiration = timeout });
            }
        }
    }
}
