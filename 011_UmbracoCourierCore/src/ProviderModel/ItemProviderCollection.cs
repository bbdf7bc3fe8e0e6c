/*
 * A singleton collection of item providers looked up by Guid or string id. Its list methods stamp
 * each returned provider with the caller's ExecutionContext. Each of the three lookup helpers
 * opens its own ExecutionContext, resolves one provider, and queries it inside that context. When
 * no provider matches, they return an empty sequence or null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Interfaces;

namespace Umbraco.Courier.Core.ProviderModel
{
    public class ItemProviderCollection : ProviderCollection<ItemProvider>
    {
        /// <summary>
        /// This is created once when the type initializes and is exposed through Instance. Because
        /// the constructors are internal, other assemblies cannot create further collections.
        /// </summary>
        private static readonly ItemProviderCollection SingletonInstance = new ItemProviderCollection();

        internal ItemProviderCollection()
        {
        }

        internal ItemProviderCollection(IDictionary<Guid, Type> providerTypes)
            : base(providerTypes)
        {
        }


        public IEnumerable<SystemItem> GetProviderAvailableSystems(Guid id)
        {
            using (var context = new ExecutionContext())
            {
                var itemProvider = GetProvider(id, context);
                // AvailableSystemItems returns a List, so the results are fully built before the
                // context is disposed at the end of the using block.
                return itemProvider == null ? Enumerable.Empty<SystemItem>() : itemProvider.AvailableSystemItems();
            }
        }

        public IEnumerable<SystemItem> GetProviderAvailableSystems(Guid id, ItemIdentifier itemIdentifier)
        {
            using (var context = new ExecutionContext())
            {
                var itemProvider = GetProvider(id, context);
                return itemProvider == null ? Enumerable.Empty<SystemItem>() : itemProvider.AvailableSystemItems(itemIdentifier);
            }
        }

        public SystemItem FindProviderSystemItem(Guid id, string systemItemId)
        {
            using (var context = new ExecutionContext())
            {    
                var itemProvider = GetProvider(id, context);
                // An unknown provider id yields null, so callers must check for null before using
                // the result.
                return itemProvider == null ? null : itemProvider.FindSystemItem(systemItemId);
            }
        }

        // Sets the execution context whenever we get providers

        public override List<ItemProvider> GetProvidersByIndex(ExecutionContext context)
        {
            var result = base.GetProvidersByIndex(context);
            // Each provider in the list gets the context that the caller passed in. Provider code
            // that reads ExecutionContext then works against that caller's context.
            foreach (var itemProvider in result)
                itemProvider.ExecutionContext = context;
            return result;
        }

        public override List<ItemProvider> GetProviders(ExecutionContext context)
        {
            var result = base.GetProviders(context);
            foreach (var itemProvider in result)
                itemProvider.ExecutionContext = context;
            return result;
        }

        public override ItemProvider GetProvider(string id, ExecutionContext context)
        {
            // These overrides only delegate to the base lookup and do not assign ExecutionContext.
            return base.GetProvider(id, context);
        }

        public override ItemProvider GetProvider(Guid providerId, ExecutionContext context)
        {
            return base.GetProvider(providerId, context);
        }

        public static ItemProviderCollection Instance { get { return SingletonInstance; } } 
    }   
}
