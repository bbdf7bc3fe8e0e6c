using System;
using System.Collections.Concurrent;


namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Manages execution contexts
    /// </summary>
    [Obsolete("NEVER USE THIS CLASS, YOU WILL HAVE PROBLEMS, Manually create an ExecutionContext and pass that in to all objects that require it")]
    public sealed class ContextManager
    {
        private static readonly ContextManager SingletonInstance = new ContextManager();

        /// <summary>
        /// Contexts stay here until End removes them. A key that is never ended keeps its context
        /// for the life of the process.
        /// </summary>
        readonly ConcurrentDictionary<String, ExecutionContext> _activeContexts = new ConcurrentDictionary<string, ExecutionContext>();

        private ContextManager()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static ContextManager Instance
        {
            get
            {
                return SingletonInstance;
            }
        }

        /// <summary>
        /// Gets the specified transfer id.
        /// </summary>
        /// <param name="key">The transfer id.</param>
        /// <returns></returns>
        public ExecutionContext Get(string key)
        {
            // The first Get for a key creates a context with UniqueId set to that key, and later
            // calls return that same instance. If calls race, the factory may run twice, but only
            // one instance is stored and returned.
            return _activeContexts.GetOrAdd(key, s =>
            {
                // A context kept across calls (the repository service's session, one request
                // per call) holds its database session in the global session, not in the request
                // that opened it, so each call's rows go inside the deployment's transaction.
                return new ExecutionContext(key);
            });
        }

        /// <summary>
        /// Ends the specified ID.
        /// </summary>
        /// <param name="key">The ID.</param>
        public void End(string key)
        {
            ExecutionContext removedCtx;
            // Ending an unknown key does nothing. A later Get with the same key creates a fresh
            // context.
            _activeContexts.TryRemove(key, out removedCtx);
        }
    }
}
