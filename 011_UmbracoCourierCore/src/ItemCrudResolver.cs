/*
 * Builds one ItemCrud instance per item type for a given persistence provider type. The first call
 * for a provider type scans for ItemCrud classes whose ItemCrudAttribute names that provider and
 * caches the matching classes. Every call then creates fresh instances of those classes, keyed by
 * the item type in the attribute, and gives each the caller's execution context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core
{
    internal class ItemCrudResolver
    {
        /// <summary>
        /// Caches the matching ItemCrud classes, keyed by provider type, so each provider type is
        /// scanned once; the instances themselves are never cached.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IEnumerable<Type>> Types = new ConcurrentDictionary<Type, IEnumerable<Type>>();

        public static Dictionary<Type,ItemCrud> GetInstances(Type itemCrudProviderType, ExecutionContext executionContext)
        {
            // Under concurrent first calls, ConcurrentDictionary may run this factory more than
            // once, but only one result is stored.
            var foundTypes = Types.GetOrAdd(itemCrudProviderType, type =>
                {
                    var allProviders = TypeFinder.FindClassesOfType<ItemCrud>();

                    var types = new List<Type>();
                    foreach (var t in allProviders)
                    {
                        var attributes = t.GetCustomAttributes(typeof(ItemCrudAttribute), false);
                        if (attributes.Length > 0)
                        {
                            var crudAttribute = attributes[0] as ItemCrudAttribute;
                            // Only the first attribute is checked, and it must name exactly this
                            // provider type.
                            if (crudAttribute != null && (crudAttribute.ItemPersistenceProvider == itemCrudProviderType))
                                types.Add(t);
                        }
                    }
                    return types;
                });

            var returnValues = new Dictionary<Type, ItemCrud>();
            foreach (var foundType in foundTypes)
            {
                var attributes = foundType.GetCustomAttributes(typeof(ItemCrudAttribute), false);

                // Safe to cast here because only types carrying a matching ItemCrudAttribute
                // were cached.
                var itemCrudAttribute = (ItemCrudAttribute)attributes[0];
                ItemCrud provider = null;
                var itemType = itemCrudAttribute.ItemType;

                try
                {
                    // Needs a public parameterless constructor; if creation or the context
                    // assignment throws, the error is logged and that class is skipped.
                    provider = (ItemCrud) Activator.CreateInstance(foundType);
                    provider.ExecutionContext = executionContext;
                }
                catch (Exception exception)
                {
                    CourierLogHelper.Error<ItemCrudResolver>("An error occurred creating provider", exception);
                }
                if (provider != null)
                {
                    // Dictionary.Add throws if two matching classes declare the same ItemType,
                    // which ends the whole call.
                    returnValues.Add(itemType, provider);
                }
            }
            return returnValues;
        }
    }
}
