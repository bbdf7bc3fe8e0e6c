namespace Umbraco.Courier.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Umbraco.Core;
    using Umbraco.Courier.Core.Configuration;
    using Umbraco.Courier.Core.Diagnostics.Logging;
    using Umbraco.Courier.Core.Enums;
    using Umbraco.Courier.Core.Extraction;
    using Umbraco.Courier.Core.Helpers;
    using Umbraco.Courier.Core.Logging;
    using Umbraco.Courier.Core.Packaging;

    /// <summary>
    /// The execution context.
    /// </summary>
    /// <remarks>This is the focal point of courier for executions, as long as you have an <c>ExecutionContext</c> you control the execution of the 
    /// revision, the connections and the data you're related to.
    /// 
    /// While the item crud provider, events etc can be shared publically between concurrent threads the execution context has a singular identity to that
    /// of the revision, storing in memory and on fileserver the typical contexts required for primary execution to the database and control over the file
    /// system
    /// </remarks>
    public class ExecutionContext : IDisposable
    {
        private ConcurrentDictionary<object, object> _contextCache = new ConcurrentDictionary<object, object>();

        private bool _disposed = false;
        private readonly ItemCrudProvider _databasePersistence;
        private RevisionExtraction _currentExtraction;
        private RevisionPackaging _currentPackaging;
        private readonly SettingsManager _settingsManager;
        private readonly EventManager _events;
        private string _revisionName;
        private string _uniqueId;

        /// <summary>
        /// Read from Context.Current.Root whenever a constructor runs. MapPath resolves relative
        /// paths against this value until it is reassigned.
        /// </summary>
        private string _currentFullPath = Umbraco.Courier.Core.Context.Current.Root;
        internal Stopwatch StopWatch = new Stopwatch();

        public ExecutionContext(SettingsManager settings, ItemCrudProvider itemCrudProvider)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
            if (itemCrudProvider == null)
                throw new ArgumentNullException("itemCrudProvider");


            UniqueId = Guid.NewGuid().ToString();

            _settingsManager = settings;
            Log = RevisionLog.Instance;
            _events = new EventManager();
            _databasePersistence = itemCrudProvider;
            // Binds the supplied provider to this context. A provider shared between contexts
            // keeps the context that set it last.
            DatabasePersistence.ExecutionContext = this;
            CourierLogHelper.Debug<ExecutionContext>("Created, UniqueId: {0}", () => UniqueId);
            StopWatch.Start();
        }

        /// <summary>
        /// Chains to the parameterless constructor, which first assigns a random UniqueId and logs
        /// it. That id is then replaced by globalContextId, so creation is logged twice.
        /// </summary>
        internal ExecutionContext(string globalContextId) : this()
        {
            UniqueId = globalContextId;
            UseGlobalSession = true;
            CourierLogHelper.Debug<ExecutionContext>("Created, UniqueId: {0}", () => UniqueId);
        }


        public ExecutionContext()
            : this(Context.Current.Settings)
        {
        }

        public ExecutionContext(SettingsManager settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            UniqueId = Guid.NewGuid().ToString();

            _settingsManager = settings;
            Log = RevisionLog.Instance;
            _events = new EventManager();
            // Assigned after settings and events are set, because this context is passed to
            // GetDefault before the constructor has finished.
            _databasePersistence = PersistenceManager.GetDefault(this);
            CourierLogHelper.Debug<ExecutionContext>("Created, UniqueId: {0}", () => UniqueId);
            StopWatch.Start();
        }

        public bool UseGlobalSession { get; private set; }

        /// <summary>
        /// Raised when this IContext instance is being used so that any owner knows that
        /// it is active and can be disposed at a later time if it is inactive.
        /// </summary>
        internal event EventHandler ContextActivity;
        
        /// <summary>
        /// Invokes the ContextActivity event
        /// </summary>
        internal void OnContextActivity()
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a NullReferenceException.
            var handler = ContextActivity;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the context cache.
        /// </summary>
        public ConcurrentDictionary<object, object> ContextCache
        {
            get
            {
                // Throws once disposed, unlike the plain property getters, which keep returning
                // their fields after Dispose.
                EnsureNotDisposed();
                this.OnContextActivity();
                return _contextCache;
            }
        }

        public ItemIdentifier CreateNewGuidId(Guid type)
        {
            var id = Guid.Empty;

            return new ItemIdentifier(id.ToString(), type);
        }

        /// <summary>
        /// Unlike CreateRootId, the identifier is not added to the cache.
        /// </summary>
        public ItemIdentifier CreateNewStringId(Guid type)
        {
            return new ItemIdentifier(string.Empty, type);
        }

        /// <summary>
        /// The first call per type caches the identifier, and later calls return a copy of the
        /// cached one.
        /// </summary>
        public ItemIdentifier CreateRootId(Guid type)
        {
            CachedItemIdentifierCollection lookupCollection;
            if (!ItemIdentifierCache.TryGetValue(type, out lookupCollection))
                ItemIdentifierCache[type] = lookupCollection = new CachedItemIdentifierCollection();

            if (lookupCollection.Contains(string.Empty))
                return lookupCollection[string.Empty];

            var newId = new ItemIdentifier(string.Empty, type);
            lookupCollection.Add(newId);
            return newId;
        }

        /// <summary>
        /// Returns the cached identifier for this key and type if one exists, else creates and
        /// caches it. Each hit builds a new ItemIdentifier from the stored value, so callers get
        /// equal but distinct instances.
        /// </summary>
        public ItemIdentifier CreateId(string key, Guid type)
        {
            // Rejected because the key indexes a Dictionary, which cannot hold a null key.
            if (key == null) throw new ArgumentNullException("key");
            CachedItemIdentifierCollection lookupCollection;
            if (!ItemIdentifierCache.TryGetValue(type, out lookupCollection))
                ItemIdentifierCache[type] = lookupCollection = new CachedItemIdentifierCollection();

            // Entries are stored under the identifier's UniqueId but looked up by key, so a hit
            // needs the earlier identifier's UniqueId to equal key.
            if (lookupCollection.Contains(key))
                return lookupCollection[key];
            
            var newId = new ItemIdentifier(key, type);
            lookupCollection.Add(newId);
            return newId;
        }

        public ItemIdentifier CreateId(string uniqueKey)
        {
            string key;
            Guid type;
            // ParseParts splits the combined key into key and type, and the result then goes
            // through the same cache as CreateId(key, type).
            ItemIdentifier.ParseParts(uniqueKey, out key, out type);
            return CreateId(key, type);
        }

        private Dictionary<Guid, CachedItemIdentifierCollection> ItemIdentifierCache
        {
            get
            {
                // Stored in ContextCache under "ExecutionContextItemIdentifierCache" (type name
                // plus suffix), so it is dropped with the context and unreachable after Dispose.
                // Any other value stored under that key would make this cast fail.
                return (Dictionary<Guid, CachedItemIdentifierCollection>)ContextCache.GetOrAdd(typeof(ExecutionContext).Name + "ItemIdentifierCache",
                    x => new Dictionary<Guid, CachedItemIdentifierCollection>());
            }
        }

        /// <summary>
        /// Ensures that this context has not been disposed
        /// </summary>
        private void EnsureNotDisposed()
        {
            if (_disposed)
                throw new InvalidOperationException("This " + typeof(ExecutionContext) + " is already disposed, ID: " + UniqueId);
        }

        /// <summary>
        /// Gets the instance of the <c>ItemPersistence</c> class
        /// </summary>
        public ItemCrudProvider DatabasePersistence
        {
            get
            {
                this.OnContextActivity();
                return _databasePersistence;
            }
        }

        /// <summary>
        /// Gets or sets the current extraction.
        /// </summary>
        /// <value>The current extraction.</value>
        public RevisionExtraction CurrentExtraction
        {
            get
            {
                this.OnContextActivity();
                return _currentExtraction;
            }
            internal set
            {
                this.OnContextActivity();
                _currentExtraction = value;
            }
        }

        /// <summary>
        /// Gets or sets the current packaging.
        /// </summary>
        /// <value>The current packaging.</value>
        public RevisionPackaging CurrentPackaging
        {
            get
            {
                this.OnContextActivity();
                return _currentPackaging;
            }
            internal set
            {
                this.OnContextActivity();
                _currentPackaging = value;
            }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public SettingsManager SettingsManager
        {
            get
            {
                this.OnContextActivity();
                return _settingsManager;
            }
        }

        /// <summary>
        /// Gets the events.
        /// </summary>
        /// <value>The events.</value>
        public EventManager Events
        {
            get
            {
                this.OnContextActivity();
                return _events;
            }
        }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>The log.</value>
        [Obsolete("Do not use this logger!!!! Use CourierLogHelper for all logging purposes, if you want to time stuff use a stop watch or integrate Umbraco.Core assembly and use DisposableTimer")]
        public RevisionLog Log { get; set; }

        /// <summary>
        /// Gets or sets the name of the revision.
        /// </summary>
        /// <value>The name of the revision.</value>
        public string RevisionName
        {
            get
            {
                this.OnContextActivity();
                return _revisionName;
            }
            internal set
            {
                this.OnContextActivity();
                _revisionName = value;
            }
        }

        /// <summary>
        /// Gets or sets the unique id.
        /// </summary>
        /// <value>The unique id.</value>
        public string UniqueId
        {
            get
            {
                this.OnContextActivity();
                return _uniqueId;
            }
            internal set
            {
                this.OnContextActivity();
                _uniqueId = value;
            }
        }

        /// <summary>
        /// Queues the event.
        /// </summary>
        /// <param name="eventAlias">The event alias.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="queue">The system queue to execute this in</param>
        public void QueueEvent(string eventAlias, ItemIdentifier itemId = null, SerializableDictionary<string, string> parameters = null, EventManagerSystemQueues queue = EventManagerSystemQueues.DeploymentComplete)
        {
            EnsureNotDisposed();
            this.OnContextActivity();
            // Instant events run at once, so later items see their effect.
            if (queue == EventManagerSystemQueues.Instant)
            {
                this.Events.ExecuteLocalEvent(eventAlias, itemId, parameters, this);
                return;
            }
            // Queued events are tagged with this context's UniqueId.
            this.Events.AddToQueue(this.UniqueId, eventAlias, itemId, parameters, queue);
        }

        /// <summary>
        /// This will execute an event inline of the current revision, used by custom item providers that need to execute custom events
        /// dynamically at runtime
        /// </summary>
        /// <param name="eventAlias">The event alias.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="parameters">The parameters.</param>
        public void ExecuteEvent(string eventAlias, ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            EnsureNotDisposed();
            this.OnContextActivity();
            // Does nothing when there is no current extraction with a destination provider, and
            // the event is then neither run nor queued.
            if (this.CurrentExtraction != null && this.CurrentExtraction.Destination != null
                && this.CurrentExtraction.Destination.Provider != null)
            {
                this.CurrentExtraction.Destination.Provider.ExecuteEvent(eventAlias, itemId, parameters);
            }
        }


        public string CurrentFullPath
        {
            get
            {
                this.OnContextActivity();
                return _currentFullPath;
            }
            set
            {
                this.OnContextActivity();
                _currentFullPath = value;
            }
        }

        public string CurrentRelativePath
        {
            get
            {
                this.OnContextActivity();
                // Path.Combine throws ArgumentNullException while RevisionName is unset. For
                // example, "revisions" and "rev1" give "revisions\rev1" on Windows.
                return Path.Combine(Settings.revisionsPath, this.RevisionName);
            }
        }

        /// <summary>
        /// Maps the path.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <returns>The mapped path</returns>
        public string MapPath(string relativePath)
        {
            this.OnContextActivity();
            return Helpers.IO.MapPath(relativePath, false, this.CurrentFullPath);
        }


        #region [ IDisposable ]

        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~ExecutionContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the resources held by this context.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Runs on every call, including repeated calls and the finalizer, before the disposed
            // check.
            if (StopWatch != null)
            {
                this.StopWatch.Stop();
            }

            CourierLogHelper.Debug<ExecutionContext>("Disposing: {0}, UniqueId: {1}", () => disposing, () => UniqueId);

            if (!_disposed)
            {
                // Managed members are touched only from Dispose(), because by the time the
                // finalizer runs they may already have been finalized.
                if (disposing)
                {
                    // Cleared first so that the Events getter used below raises no activity
                    // notification to owners during disposal.
                    ContextActivity = null;

                    //dispose all events that are cached in this context
                    if (this.Events != null)
                    {
                        this.Events.Dispose();
                    }

                    //Loop through each object in the cache and dispose any IDisposable ones
                    if (_contextCache != null)
                    {
                        // Reads the field rather than ContextCache, so no activity is raised.
                        // Every IDisposable value is disposed before the dictionary is cleared and
                        // released.
                        foreach (var d in _contextCache)
                        {
                            d.Value.DisposeIfDisposable();
                        }

                        _contextCache.Clear();
                        _contextCache = null;
                    }
                }

                // Set even when called from the finalizer, so a later Dispose skips the managed
                // cleanup.
                _disposed = true;
            }
        }


        #endregion

        // This nested copy is written for the newer ObjectIdentifier API; the top-level
        // CachedItemIdentifierCollection.cs has the same Contains/indexer/Add and takes over.
#if NEWER_OBJECTIDENTIFIER_API
        /// <summary>
        /// A cached instance collection for ItemIdentifiers per each object type group
        /// </summary>
        private class CachedItemIdentifierCollection
        {
            /// <summary>
            /// Stores ObjectIdentifier values and hands out a new ItemIdentifier on every read.
            /// Reading a missing key throws KeyNotFoundException, so callers check Contains first.
            /// </summary>
            private Dictionary<string, ObjectIdentifier> _collection = new Dictionary<string, ObjectIdentifier>();

            /// <summary>
            /// Creates a new instance lazily or returns the existing one if it exists
            /// </summary>
            /// <param name="uniqueId"></param>
            /// <returns></returns>
            public ItemIdentifier this[string uniqueId]
            {
                get { return new ItemIdentifier(_collection[uniqueId]); }
            }

            public void Add(ItemIdentifier itemId)
            {
                // Indexer assignment replaces an entry with the same UniqueId instead of throwing.
                _collection[itemId.UniqueId] = new ObjectIdentifier(itemId.Value, itemId.ItemType);
            }

            public bool Contains(string uniqueId)
            {
                return _collection.ContainsKey(uniqueId);
            }
        }
#endif
    }
}
