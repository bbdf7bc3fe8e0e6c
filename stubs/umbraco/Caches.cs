// Stand-in for the CMS host (v7 era): cache refreshers on one server (no messenger) and the published
// caches. Not the host itself.
using System;
using System.Collections.Concurrent;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Umbraco.Web.Cache
{
    /// <summary>One server: each refresh runs here at once.</summary>
    public class DistributedCache
    {
        public static DistributedCache Instance { get; } = new DistributedCache();

        public void Refresh(Guid refresherId, Guid id) { RefreshAll(refresherId); }
        public void Refresh(Guid refresherId, int id) { RefreshAll(refresherId); }

        /// <summary>Drops the runtime and repository caches, where the host keeps the entities of every refresher.</summary>
        public void RefreshAll(Guid refresherId)
        {
            ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearAllCache();
            ApplicationContext.Current.ApplicationCache.IsolatedRuntimeCache.ClearAllCaches();
        }
    }

    public static class DistributedCacheExtensions
    {
        public static void RefreshPageCache(this DistributedCache dc, IContent content) { dc.RefreshAllPageCache(); }

        /// <summary>Rebuilds the published XML and clears the routes.</summary>
        public static void RefreshAllPageCache(this DistributedCache dc)
        {
            ((ContentService)ApplicationContext.Current.Services.ContentService).RePublishAll();
            ((PublishedCache.PublishedCaches)PublishedCache.PublishedCachesResolver.Current.Caches).ClearRoutes();
        }

        public static void RefreshDictionaryCache(this DistributedCache dc, int id)
        {
            ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem("UmbracoDictionaryCache");
        }
    }
}

namespace Umbraco.Web.PublishedCache
{
    public interface IPublishedCaches { }

    public class PublishedCaches : IPublishedCaches
    {
        private readonly ContentCache _contentCache = new ContentCache();
        internal void ClearRoutes() { _contentCache.RoutesCache.Clear(); }
    }

    /// <summary>The published content cache; routes are cached by URL.</summary>
    public class ContentCache
    {
        public ConcurrentDictionary<string, int> RoutesCache { get; } = new ConcurrentDictionary<string, int>();
    }

    public class PublishedCachesResolver
    {
        public static PublishedCachesResolver Current { get; } = new PublishedCachesResolver();
        public IPublishedCaches Caches { get; } = new PublishedCaches();
    }
}
