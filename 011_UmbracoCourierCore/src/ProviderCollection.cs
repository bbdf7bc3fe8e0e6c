/*
 * Keeps a registry of provider types for T, keyed by each provider's Guid Id, and turns it into
 * live instances per ExecutionContext. The protected constructor scans for subclasses of T with
 * TypeFinder and registers them; the internal one takes a ready map and runs no scan. GetProviders
 * creates one instance of each registered type the first time a context asks, stores the list in
 * that context's ContextCache and hands each instance the context. GetProvider, by id or by type
 * name, resolves the registered Type and picks the matching instance from that list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Defines a collection of providers.
    /// </summary>
    /// <typeparam name="T">The type of the provider.</typeparam>
    public abstract class ProviderCollection<T> where T : ProviderBase
    {
        /// <summary>
        /// The given dictionary replaces the default one and is used as it is.
        /// </summary>
        internal ProviderCollection(IDictionary<Guid,Type> providerTypes)
        {
            _providerTypes = providerTypes;
        }

        /// <summary>
        /// Initialize runs from the base constructor, before any derived constructor body, and
        /// fills the field-initialised dictionary.
        /// </summary>
        protected ProviderCollection()
        {
            Initialize();
        }

        private readonly IDictionary<Guid, Type> _providerTypes = new Dictionary<Guid, Type>();

        protected IDictionary<Guid, Type> ProviderTypes
        {
            get { return _providerTypes; }
        }

        /// <summary>
        /// Determines whether the collection contains a specified provider.
        /// </summary>
        /// <param name="id">The unique identifier of the provider.</param>
        public bool ContainsProvider(Guid id)
        {
            return ProviderTypes.ContainsKey(id);
        }


        /// <summary>
        /// Determines whether the collection contains a specified providers type
        /// </summary>
        /// <param name="type">The String type.</param>
        public bool ContainsProvider(string type)
        {
            // A name containing a dot must equal the full type name. Without a dot it matches only
            // the last segment, so "Foo" matches "A.B.Foo" but not "A.BFoo".
            if (type.Contains('.'))
            {
                return ProviderTypes.Values.Any(x => x.ToString() == type);
            }

            return ProviderTypes.Values.Any(x => x.ToString().EndsWith("." + type));
        }


        /// <summary>
        /// Gets a specified provider.
        /// </summary>
        /// <param name="providerId">The providers id.</param>
        /// <param name="executionContext">The current execution context.</param>
        public virtual T GetProvider(Guid providerId, ExecutionContext executionContext)
        {
            if (executionContext == null)
            {
                var ex = new ArgumentNullException("executionContext");
                CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, ex);
                throw ex;
            }

            if (ProviderTypes.ContainsKey(providerId))
            {
                // The chosen instance is cached per context under a key that includes the id, so
                // repeated lookups skip the list scan.
                var cacheKey = typeof(ProviderCollection<T>) + "-GetProvider-" + providerId;
                var ret = (T)(executionContext.ContextCache.GetOrAdd(
                    cacheKey,
                    o =>
                    {

                        // Matching is on exact runtime type, so a subclass of the registered type
                        // does not count. No match is logged and thrown as a
                        // NullReferenceException.
                        var item = GetProviders(executionContext).FirstOrDefault(x => x.GetType() == ProviderTypes[providerId]);
                        if (item != null)
                            return item;

                        var ex = new NullReferenceException("The provider could not be cast to type " + typeof(T));
                        CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, ex);
                        throw ex;
                    }));

                return ret;
            }

            // An id that was never registered gives a ProviderException, which is also logged.
            var exProvider = new ProviderException(String.Format("No provider<" + typeof(T) + "> with id '{0}' found", providerId));
            CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, exProvider);
            throw exProvider;
        }

        /// <summary>
        /// Gets a specified provider.
        /// </summary>
        /// <param name="type">The providers type.</param>
        /// <param name="executionContext">The current execution context.</param>
        public virtual T GetProvider(String type, ExecutionContext executionContext)
        {
            if (executionContext == null)
            {
                var ex = new ArgumentNullException("executionContext");
                CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, ex);
                throw ex;
            }

            //find whole type or type suffix
            var providerType = type.Contains('.')
                                   ? ProviderTypes.Values.FirstOrDefault(x => x.ToString() == type)
                                   : ProviderTypes.Values.FirstOrDefault(x => x.ToString().EndsWith("." + type));

            if (providerType != null)
            {
                var item = GetProviders(executionContext).FirstOrDefault(x => x.GetType() == providerType);
                if (item != null)
                    return item;

                var ex = new NullReferenceException("The provider could not be cast to type " + typeof(T));
                CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, ex);
                throw ex;
            }

            var exProvider = new ProviderException(String.Format("No provider with type '{0}' found", type));
            CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, exProvider);
            throw exProvider;
        }

        /// <summary>
        /// Gets the providers.
        /// </summary>
        /// <param name="executionContext">The current execution context.</param>
        public virtual List<T> GetProviders(ExecutionContext executionContext)
        {
            if (executionContext == null)
            {
                var ex = new ArgumentNullException("executionContext");
                CourierLogHelper.Error<ProviderCollection<T>>(string.Empty, ex);
                throw ex;
            }

            var cacheKey = typeof(ProviderCollection<T>) + "-GetProviders";
            // Built once per context, so two ExecutionContexts get separate instances while calls
            // on the same context share them. Activator's true flag allows non-public
            // parameterless constructors, anything that is not a T is dropped, and the list is
            // sorted by Name.
            var result = executionContext.ContextCache.GetOrAdd(cacheKey, o =>
            {
                var providers = ProviderTypes.Select(x => Activator.CreateInstance(x.Value, true) as T)
                    .Where(x => x != null)
                    .OrderBy(x => x.Name)
                    .ToList();

                //pass in the execution context to each item to facilitate the 
                // correct cache, etc...
                providers.ForEach(x => x.ExecutionContext = executionContext);

                return providers;
            });

            return (List<T>) result;
        }


        public virtual List<T> GetProvidersByIndex(ExecutionContext executionContext)
        {
            // Sorts a fresh copy by Index and leaves the cached Name-ordered list unchanged.
            return GetProviders(executionContext).OrderBy(x => x.Index).ToList();
        }

        /// <summary>
        /// Initializes and registers all providers.
        /// </summary>
        protected void Initialize()
        {
            // Sorting on a bool puts false first, so types outside the Umbraco.Courier.Providers
            // namespace register before those inside it. Together with the duplicate rule in
            // RegisterProviders, this order decides which of two types sharing an Id is kept.
            var result = TypeFinder.FindClassesOfType<T>()
                .OrderBy(t => t.FullName.IfNotNull(f => f.StartsWith("Umbraco.Courier.Providers", StringComparison.OrdinalIgnoreCase)))
                .ToArray();

            // initalize and register each type
            RegisterProviders(result);
        }

        /// <summary>
        /// Initializes and registers each provider.
        /// </summary>
        /// <param name="types">A list of provider types.</param>
        private void RegisterProviders(IEnumerable<Type> types)
        {
            foreach (var providerType in types)
            {
                T instance = default(T);

                try
                {
                    // Only public, concrete, closed types are created. A constructor failure is
                    // logged and that type is skipped.
                    if (providerType.IsVisible && // type must be visible (public etc)
                        !providerType.IsAbstract &&
                        !providerType.ContainsGenericParameters)
                    {
                        instance = Activator.CreateInstance(providerType, true) as T;
                    }
                }
                catch (Exception ex)
                {
                    CourierLogHelper.Error<ProviderCollection<T>>("Can't initialize provider '" + providerType.FullName, ex);
                }

                if (instance == null)
                    continue;

                // register the type
                try
                {
                    // On a duplicate Id, a type deriving from T indirectly replaces the earlier
                    // entry. A type deriving from T directly makes Add throw, which is logged and
                    // leaves the earlier entry. Example: X : T registers first, then Y : S : T
                    // with the same Id, so Y removes X and takes its place. In the reverse order,
                    // X's Add fails and Y stays.
                    if (instance.GetType().BaseType != typeof(T))
                        if (ProviderTypes.ContainsKey(instance.Id))
                            ProviderTypes.Remove(instance.Id);
                    ProviderTypes.Add(instance.Id, providerType);
                }
                catch (Exception ex)
                {
                    CourierLogHelper.Error<ProviderCollection<T>>("Can't import provider '" + providerType.FullName + "' id: " + instance.Id, ex);
                }
            }
        }
    }
}
