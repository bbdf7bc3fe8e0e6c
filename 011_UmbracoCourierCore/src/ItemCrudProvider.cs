/*
 * Routes item persistence to one ItemCrud per item type and caches the items it retrieves. The
 * ItemCrud map is fetched lazily from ItemCrudResolver using this provider's ExecutionContext. The
 * item cache is a MemoryCache stored in that context's ContextCache, with a 15-second sliding
 * expiration. RetrieveItem reads the cache before asking the ItemCrud and caches non-null results,
 * PersistItem refreshes or evicts the entry, and DeleteItem evicts it on success. Id lookups,
 * logging and parameterised queries are abstract; session and transaction hooks are empty virtual
 * methods for subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Caching;
using System.ComponentModel;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core
{
    public abstract class ItemCrudProvider : ProviderBase
    {

        /// <summary>
        /// One policy is shared by every cache entry. An entry is dropped after 15 seconds without
        /// access, and each access restarts the timer.
        /// </summary>
        private static readonly CacheItemPolicy CachePolicy = new CacheItemPolicy()
                                                                  {
                                                                      SlidingExpiration = TimeSpan.FromSeconds(15)
                                                                  };

        /// <summary>
        /// Filled on the first read of ItemCrudProviders and kept for the life of the instance,
        /// even if ExecutionContext is later replaced.
        /// </summary>
        private Dictionary<System.Type, ItemCrud> _persisters;

        public bool Initialized { get; set; }
        public ConnectionStringSettings ConnectionString { get; set; }
        
        /// <summary>
        /// Gets the item crud providers.
        /// </summary>
        /// <value>The item crud providers.</value>
        public Dictionary<System.Type, ItemCrud> ItemCrudProviders
        {
            get
            {
                // The check runs on every read, even after the map is already cached.
                if (ExecutionContext == null)
                {
                    throw new NullReferenceException("The ExecutionContext is null, perhaps this object was resolved from PersistenceManager.Default which does not assign an ExecutionContext?");
                }

                //one instance of each ItemCrud per ItemCrudProvider
                return _persisters ?? (_persisters = ItemCrudResolver.GetInstances(GetType(), ExecutionContext));
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This is not used and will be removed in future versions")]
        public bool NeedsCommit { get; set; }
        public bool RequiresHttpContext { get; set; }

        public abstract int GetNodeId(Guid uniqueId);

        public abstract Dictionary<Guid, int> GetNodeIds(params Guid[] uniqueIds);
        public abstract Dictionary<Guid, int> GetNodeIds(Guid nodeObjectType, params Guid[] uniqueIds);

        public abstract int GetNodeId(Guid uniqueId, Guid nodeObjectType);
        public abstract Guid GetUniqueId(string nodeName, Guid nodeObjectType);
        public abstract string GetNodeName(Guid uniqueId, Guid nodeObjectType);
        public abstract Guid GetUniqueIdFromMediaFile(string filepath);

        public abstract Guid GetUniqueId(int nodeId);

        public abstract Dictionary<int, Guid> GetUniqueIds(params int[] nodeId);
        public abstract Dictionary<int, Guid> GetUniqueIds(Guid nodeObjectType, params int[] nodeId);

        public abstract Tuple<Guid, Guid> GetUniqueIdWithType(int nodeId);

        public abstract Guid GetUniqueId(int nodeId, Guid nodeObjectType);

        public virtual void BeginTransaction(string key) { }
        public virtual void CloseSession(string key) { }
        public virtual void CommitTransaction(string key) { }

        public abstract bool IsNested { get; }

        public abstract bool SessionOpened { get; }

        public bool DeleteItem<T>(ItemIdentifier itemId) where T : Item
        {
            var type = typeof(T);
            var provider = GetCrudForType(type);
            var ret = provider.DeleteItem<T>(itemId);
            // A false result leaves the cache untouched, so RetrieveItem can still return a cached
            // copy until it expires.
            if (ret)
            {
                // Removes a context cache entry keyed "RetrieveItem_" plus the id. That is not
                // where RetrieveItem caches, so the MemoryCache entry may stay.
                // Items are cached in RetrieveItemCache under their unique key, and a
                // successful delete returns true.
                RetrieveItemCache.Remove(itemId.UniqueKey());
                return true;
            }
            return false;
        }


        /// <summary>
        /// Flushes any uncommitted work
        /// </summary>
        [Obsolete("This isn't used and will be removed in future versions")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void Flush(string key) { }

        public abstract void Log(string type, string comment);

        public virtual void Rollback(string key) { }

        public abstract IList<T> Query<T>(string query, Dictionary<string, Object> parameters);

        public IList<T> Query<T>(string query) { return Query<T>(query, new Dictionary<string, object>()); }

        /// <summary>
        /// Returns null for an item type with no registered ItemCrud. In that case PersistItem
        /// returns the item unchanged and RetrieveItem throws InvalidOperationException.
        /// </summary>
        public ItemCrud GetCrudForType(System.Type type)
        {
            if (!ItemCrudProviders.ContainsKey(type))
            {
                return null;
            }

            return ItemCrudProviders[type];
        }

        public virtual void Initialize(string key)
        {
        }


        public virtual void OpenSession(string key)
        {


        }

        /// <summary>
        /// Types without an ItemCrud pass through untouched and nothing is cached. Otherwise, if
        /// the ItemCrud returns a copy, that copy is stored under the copy's ItemId key. If it
        /// returns null, the input's key is evicted so the next RetrieveItem goes back to the
        /// ItemCrud.
        /// </summary>
        public T PersistItem<T>(T item) where T : Item
        {
            var type = typeof(T);
            var provider = GetCrudForType(type);
            
            if(provider == null)
                return item;    

            var result = provider.PersistItem(item);

            if (result != null)
            {
                //update cache
                RetrieveItemCache.Set(result.ItemId.UniqueKey(), result, CachePolicy);
            }
            else
            {
                //remove from cache
                var cached = RetrieveItemCache.Get(item.ItemId.UniqueKey());
                if (cached != null)
                {
                    RetrieveItemCache.Remove(item.ItemId.UniqueKey());
                }
            }

            return result;
        }

        private MemoryCache RetrieveItemCache
        {
            get
            {
                // The key is built from ItemCrudProvider rather than the runtime type. Every
                // provider using the same ExecutionContext therefore shares one cache, named
                // ItemCrudProviderRetrieveItemCache, with entries keyed only by item id.
                var key = typeof (ItemCrudProvider).Name + "RetrieveItemCache";
                return (MemoryCache) ExecutionContext.ContextCache.GetOrAdd(
                    key,
                    x => new MemoryCache(key));
            }
        }

		/// <summary>
		/// Retrieves an item from the persistance mechanism.
		/// </summary>
		/// <param name="itemId">The item identifier.</param>
	    public T RetrieveItem<T>(ItemIdentifier itemId) where T : Item
	    {
                 
            // A hit is returned before the try block, so a cached object of another type throws
            // InvalidCastException directly, not wrapped in RetrieveException.
            var cached = RetrieveItemCache.Get(itemId.UniqueKey());
            if (cached != null)
            {
                return (T) cached;
            }

            try
	        {
	            var type = typeof (T);
	            var provider = GetCrudForType(type);
	            if (provider == null)
	            {
	                throw new InvalidOperationException(
	                    "Could not retrieve the CRUD provider for type " + type);
	            }

	            var result = provider.RetrieveItem<T>(itemId);

                // Null results are not cached, so a missing item is looked up again on every call.
                if (result != null)
                {
                    //update cache
                    RetrieveItemCache.Set(itemId.UniqueKey(), result, CachePolicy);
                }

	            return result;
	        }
            catch (Exception ex)
	        {
                Core.Logging.CourierLogHelper.Error<ItemCrudProvider>("An error occurred in RetrieveItem<T>", ex);

                throw new Exceptions.RetrieveException(itemId, ex);
	        }
	    }

        /// <summary>
        /// No caching here; the list comes straight from the ItemCrud, whose default is empty.
        /// </summary>
        public List<SystemItem> AvailableItems<T>() where T : Item
        {
            var type = typeof(T);
            var provider = GetCrudForType(type);
            return provider.AvailableItems<T>();
        }

        public List<SystemItem> AvailableItems<T>(ItemIdentifier itemId) where T : Item
        {
            var type = typeof(T);
            var provider = GetCrudForType(type);
            return provider.AvailableItems<T>(itemId);
        }

        /// <summary>
        /// Only stored; nothing in this class reads it, and it starts as "default".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This has no affect and is not used")]
        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }
        private string _sessionKey = "default";
    }
}
