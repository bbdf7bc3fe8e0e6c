using System;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Tasks;
using Umbraco.Courier.Core.Services;
using System.Collections.Generic;
using Umbraco.Courier.Core.Serialization;

namespace Umbraco.Courier.Core.Cache
{
    /// <summary>
    /// Process-wide singleton. Items are kept in the runtime memory cache and as files under one or
    /// more cache directories.
    /// </summary>
    public sealed class ItemCacheManager
    {
        static readonly ItemCacheManager SingletonInstance = new ItemCacheManager();
        static readonly XmlNode CacheProviderConfig = Settings.CacheProviderSettings;
        static readonly object SpinLock = new object();

        /// <summary>
        /// The root is resolved once, when the singleton is built. Setting CacheDirectory moves
        /// reads, clears and the default store location together.
        /// </summary>
        string _root = Context.Current.MapPath(Settings.cacheFolderPath);

        public string CacheDirectory
        {
            get { return _root; }
            set { _root = value; }
        }

        private readonly object _runtimeCachingLock = new object();

        private ItemCacheManager()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static ItemCacheManager Instance
        {
            get
            {
                return SingletonInstance;
            }
        }

        /// <summary>
        /// Determines whether the specified id is cacheable.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        ///   <c>true</c> if the specified id is cacheable; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCacheable(ItemIdentifier id)
        {
            // With no provider config, an item is cacheable exactly when caching is enabled
            // globally.
            if (CacheProviderConfig == null)
                return Settings.EnableCaching;

            // A provider entry with id '*' makes every provider cacheable.
            return CacheProviderConfig.SelectSingleNode(".//provider [@id = '*' or @id = '" + id.ProviderId + "']") != null;
        }

        /// <summary>
        /// Cacheables the directories.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public List<string> CacheLocations(ItemIdentifier id)
        {
            var directories = new List<string>();
            var providerId = id.ProviderId.ToString();

            // Both the root and the configured paths are lowercased, so duplicates are found
            // regardless of case. For example, "C:\Cache" and "c:\cache" give one entry.
            if (Settings.EnableCaching && IsCacheable(id))
                directories.Add(_root.ToLower());

            if (CacheProviderConfig != null)
            {
                var nodes = CacheProviderConfig.SelectNodes(".//add [provider/@id = '*' or provider/@id = '" + providerId + "']");

                foreach (XmlNode n in nodes)
                {
                    // Every matching add node must carry a path attribute, or this line throws.
                    var path = n.Attributes["path"].Value.ToLower();
                    if (!directories.Contains(path)) directories.Add(path);
                }
            }
            return directories;
        }

        /// <summary>
        /// Clears the item.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="provider"></param>
        public void ClearItem(ItemIdentifier id, ItemProvider provider)
        {
            // clear item from runtime cache
            Services.Caching.ClearCacheItem(id.UniqueKey());

            // remove directory file
            var path = ItemCachePath(_root, id, provider);
            // Only the file under the root is deleted. Copies in other configured locations stay.
            if (Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public Item GetItem(ItemIdentifier id, ItemProvider provider)
        {
            var path = ItemCachePath(_root, id, provider);
            // The memory cache is consulted only when the file under the root exists, so a missing
            // file returns null. On a miss, the file is deserialized and cached for ten minutes.
            if (Exists(path))
                return Caching.GetCacheItem(id.UniqueKey(), _runtimeCachingLock, TimeSpan.FromMinutes(10), () =>
                {
                    using (var stream = File.OpenRead(path))
                        return provider.Deserialize(id, stream);
                });


            return null;
        }

        /// <summary>
        /// Determines whether the specified id is cached in the specified provider
        /// </summary>
        /// <param name="id"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public bool Exists(ItemIdentifier id, ItemProvider provider)
        {
            var path = ItemCachePath(_root, id, provider);
            return Exists(path);
        }

        /// <summary>
        /// Exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Asynchronously stores the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="provider"></param>
        public void StoreItemAsync(Item item, ItemProvider provider)
        {
            var stackRunner = new BackgroundTaskRunner<GenericBackgroundTask>(false, false);
            // Queues the store on a new background runner, so this call does not wait for
            // serialization or file writes.
            stackRunner.Add(new GenericBackgroundTask(() => StoreItem(item, provider)));
        }

        /// <summary>
        /// Stores the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="provider"></param>
        public void StoreItem(Item item, ItemProvider provider)
        {
            if (item == null)
                return;
           
            // cache in memory with twenty minute expiration
            Caching.Add(item.ItemId.UniqueKey(), item, new TimeSpan(0, 0, 20, 0), _runtimeCachingLock);

            // get all caching locations for the specified item.
            var dirs = CacheLocations(item.ItemId);
            // With no locations, the item is kept in memory only.
            if (dirs.Count <= 0)
                return;

            // The item is serialized once, and the same stream is written to every location.
            using (var streams = Serializer.SerializeToStream(item, item.GetType()))
                foreach (var location in dirs)
                {
                    var dir = location;

                    // A bare name with no separator is taken as a folder under the revisions path.
                    // For example, "backup" becomes revisionsPath + "/backup".
                    if (!location.Contains('/') && !location.Contains('\\'))
                    {
                        dir = Settings.revisionsPath + "/" + location;
                    }

                    dir = ItemCachePath(dir, item.ItemId, provider);
                    SaveFile(dir, streams);
                }
        }
        
        private string ItemCachePath(string directory, ItemIdentifier id, ItemProvider provider)
        {
            var file = IO.SanitizeFileName(id.Id);
            // The path has the form directory/RevisionFolderName/ExtractionDirectory/<sanitized
            // id>.<fileExt>.
            return Path.Combine(directory, Settings.RevisionFolderName, provider.ExtractionDirectory, file + "." + Settings.fileExt);
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="contents">The contents.</param>
        private static void SaveFile(string path, Stream contents)
        {
            // An empty stream writes nothing, so any existing file is left as it was.
            if (contents == null || contents.Length <= 0)
                return;

            // The static lock serializes writes from all threads, including background stores, so
            // no two writes to a file overlap.
            lock (SpinLock)
            {
                // Paths are mapped here, so callers may pass virtual or relative paths.
                var mappedPath = Context.Current.MapPath(path);
                var directoryPath = Path.GetDirectoryName(mappedPath);
                if (directoryPath != null)
                    Directory.CreateDirectory(directoryPath.TrimEnd('\\'));

                // save this to file system
                using (var file = new FileStream(mappedPath, FileMode.Create))
                {
                    // The stream is rewound because it is copied once per location. A stream that
                    // cannot seek only yields full content on its first copy.
                    if (contents.CanSeek)
                        contents.Position = 0;
                    contents.CopyTo(file);
                }
            }
        }
    }
}
