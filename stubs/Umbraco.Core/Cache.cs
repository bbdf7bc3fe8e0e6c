// Stand-in for the CMS host (v7 era): the runtime caches the parts read and clear. Not the host itself.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Caching;
using Umbraco.Core.Cache;

namespace Umbraco.Core
{
    public class CacheHelper
    {
        public IRuntimeCacheProvider RuntimeCache { get; } = new ObjectCacheRuntimeCacheProvider();
        public IsolatedRuntimeCache IsolatedRuntimeCache { get; } = new IsolatedRuntimeCache();
    }
}

namespace Umbraco.Core.Cache
{
    public interface IRuntimeCacheProvider
    {
        T GetCacheItem<T>(string key, Func<T> factory, TimeSpan timeout);
        void ClearCacheItem(string key);
        void ClearAllCache();
    }

    public class ObjectCacheRuntimeCacheProvider : IRuntimeCacheProvider
    {
        private readonly MemoryCache _cache = new MemoryCache("umbraco-runtime");

        public T GetCacheItem<T>(string key, Func<T> factory, TimeSpan timeout)
        {
            var existing = _cache.Get(key);
            if (existing is T) return (T)existing;
            var value = factory();
            if (value != null) _cache.Set(key, value, DateTimeOffset.Now.Add(timeout));
            return value;
        }

        public void ClearCacheItem(string key) { _cache.Remove(key); }

        public void ClearAllCache()
        {
            foreach (var key in _cache.Select(e => e.Key).ToList()) _cache.Remove(key);
        }

        /// <summary>Removes the entries whose value is a T.</summary>
        public void ClearCacheObjectTypes<T>()
        {
            foreach (var key in _cache.Where(e => e.Value is T).Select(e => e.Key).ToList()) _cache.Remove(key);
        }
    }

    /// <summary>One runtime cache per entity type (the repositories' caches).</summary>
    public class IsolatedRuntimeCache
    {
        private readonly ConcurrentDictionary<Type, Lazy<ObjectCacheRuntimeCacheProvider>> _isolatedCache = new ConcurrentDictionary<Type, Lazy<ObjectCacheRuntimeCacheProvider>>();

        public ObjectCacheRuntimeCacheProvider GetOrCreateCache<T>()
        {
            return _isolatedCache.GetOrAdd(typeof(T), t => new Lazy<ObjectCacheRuntimeCacheProvider>(() => new ObjectCacheRuntimeCacheProvider())).Value;
        }

        public void ClearCache<T>()
        {
            Lazy<ObjectCacheRuntimeCacheProvider> cache;
            if (_isolatedCache.TryGetValue(typeof(T), out cache)) cache.Value.ClearAllCache();
        }

        public void ClearAllCaches()
        {
            foreach (var cache in _isolatedCache.Values) cache.Value.ClearAllCache();
        }
    }
}
