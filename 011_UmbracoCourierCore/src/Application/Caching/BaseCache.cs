/*
 * Keeps one shared list of weak references to every cache that has been built, and runs one
 * background thread over it. Every 60000 ms the thread drops references whose cache has been
 * garbage collected, then asks each live cache to remove its expired items. Because the references
 * are weak, registering a cache never keeps it alive. All subclasses share the list, and code
 * locks on the list itself to guard it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Umbraco.Courier.Core.Application.Caching
{
    public abstract class BaseCache
    {
        private const int cleanupInterval = 60000;
        private static IList<WeakReference> cachesToCleanup = new List<WeakReference>();

        static BaseCache()
        {
            // Runs once, before the type is first used. The background flag means this endless
            // loop doesn't keep the process from exiting.
            new Thread(CleanupCachesThread){IsBackground = true, Priority = ThreadPriority.BelowNormal}.Start();
        }

        private static void CleanupCachesThread()
        {
            while (true)
            {
                // The thread sleeps first, so the first cleanup pass comes one interval after the
                // thread starts.
                Thread.Sleep(cleanupInterval);
                RemoveGarbageCollectedCaches();
                CleanupCaches();
            }
        }

        private static void RemoveGarbageCollectedCaches()
        {
            lock (cachesToCleanup)
            {
                var referencesToRemove = GetReferencesToRemove();
                foreach (var reference in referencesToRemove)
                {
                    cachesToCleanup.Remove(reference);
                }
            }
        }

        /// <summary>
        /// Callers must hold the cachesToCleanup lock, as RemoveGarbageCollectedCaches does. Dead
        /// references go into a separate list so the indexed loop isn't disturbed by removals.
        /// </summary>
        private static IList<WeakReference> GetReferencesToRemove()
        {
            IList<WeakReference> referencesToRemove = new List<WeakReference>();
            for (var i = 0; i < cachesToCleanup.Count; i++)
            {
                var reference = cachesToCleanup[i];
                var cache = GetCache(reference);
                if (cache == null) referencesToRemove.Add(reference);
            }
            return referencesToRemove;
        }

        private static void CleanupCaches()
        {
            WeakReference[] references;
            lock (cachesToCleanup)
            {
                // The list is copied under the lock, and RemoveExpiredItems then runs outside it,
                // so new caches can register while subclasses clean up.
                references = new WeakReference[cachesToCleanup.Count];
                cachesToCleanup.CopyTo(references, 0);
            }
            for (var i = 0; i < references.Length; i++)
            {
                var reference = references[i];
                var cache = GetCache(reference);
                if (cache != null) cache.RemoveExpiredItems();
            }
        }
        
        private static BaseCache GetCache(WeakReference reference)
        {
            // Target turns null once the cache has been collected, and "as" then yields null,
            // which callers skip.
            return reference.Target as BaseCache;
        }

        protected abstract void RemoveExpiredItems();

        public BaseCache()
        {
            // Registration happens in the base constructor, before any derived constructor body
            // runs. The list is locked while the reference is added.
            lock (cachesToCleanup)
            {
                cachesToCleanup.Add(new WeakReference(this));
            }
        }
    }
}
