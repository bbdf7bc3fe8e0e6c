/*
 * Runs data resolver providers at each stage of an item's or resource's extraction, packaging and
 * post-processing. The public stage methods forward an item or resource with a matching ItemEvent.
 * Item stages pick resolvers whose ResolvableTypes contain the item's runtime type, let each
 * resolver and then ExecutingItemDataResolver subscribers veto it, and call the matching resolver
 * method. Resource stages pick resource resolvers by item type and call, by reflection, a public
 * method named after the event, skipping methods declared in Umbraco.Courier.Core types. Item
 * resolver lists and reflected resource methods are cached in the execution context.
 */
namespace Umbraco.Courier.Core
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Umbraco.Courier.Core.Enums;
    using Umbraco.Courier.Core.ProviderModel;

    #endregion

    /// <summary>
    /// The resolution manager.
    /// </summary>
    public sealed class ResolutionManager
    {
        #region Constants and Fields

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static readonly ResolutionManager SingletonInstance = new ResolutionManager();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Prevents a default instance of the <see cref="ResolutionManager"/> class from being created. 
        /// </summary>
        private ResolutionManager()
        {
        }


        /// <summary>
        /// Event raised while Courier is executing a provider. This is a general event for all providers.
        /// </summary>
        public event EventHandler<ItemDataResolverEventArgs> ExecutingItemDataResolver;

        #endregion

        #region Properties

        /// <summary>
        /// Gets Instance.
        /// </summary>
        public static ResolutionManager Instance
        {
            get
            {
                return SingletonInstance;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises ExecutingItemDataResolver synchronously, so handlers run in subscription order
        /// and all of them finish before ShouldExecute reads Cancel from the shared args. With no
        /// subscribers it does nothing.
        /// </summary>
        private void OnExecutingItemDataResolver(ItemDataResolverEventArgs e)
        {
            if (ExecutingItemDataResolver != null)
            {
                ExecutingItemDataResolver(this, e);
            }
        }


        /// <summary>
        /// Each item stage method only pairs its arguments with one ItemEvent, e.g. ExtractingItem
        /// passes ItemEvent.Extracting and PackagedItem passes ItemEvent.Packaged.
        /// </summary>
        public void ExtractingItem(Item item, ItemProvider provider)
        {
            this.ExecuteResolver(item, ItemEvent.Extracting, provider);
        }

        public void ExtractedItem(Item item, ItemProvider provider)
        {
            this.ExecuteResolver(item, ItemEvent.Extracted, provider);
        }

        public void PackagingItem(Item item, ItemProvider provider)
        {
            this.ExecuteResolver(item, ItemEvent.Packaging, provider);
        }

        public void PackagedItem(Item item, ItemProvider provider)
        {
            this.ExecuteResolver(item, ItemEvent.Packaged, provider);
        }

        public void PostProcessingItem(Item item, ItemProvider provider)
        {
            this.ExecuteResolver(item, ItemEvent.PostProcessing, provider);
        }

        public void PostProcessedItem(Item item, ItemProvider provider)
        {
            this.ExecuteResolver(item, ItemEvent.PostProcessed, provider);
        }      

        /// <summary>
        /// Resource stage methods pass events whose names, such as PackagingResource, later become
        /// the method name looked up on each resource resolver.
        /// </summary>
        public void PackagingResource(ItemIdentifier itemId, Type itemType, Resource resource, ItemProvider provider)
        {
            this.ExecuteResourceResolver(itemId, itemType, resource, ItemEvent.PackagingResource, provider);
        }

        public void PackagedResource(ItemIdentifier itemId, Type itemType, Resource resource, ItemProvider provider)
        {
            this.ExecuteResourceResolver(itemId, itemType, resource, ItemEvent.PackagedResource, provider);
        }

        public void ExtractingResource(ItemIdentifier itemId, Type itemType, Resource resource, ItemProvider provider)
        {
            this.ExecuteResourceResolver(itemId, itemType, resource, ItemEvent.ExtractingResource, provider);
        }

        public void ExtractedResource(ItemIdentifier itemId, Type itemType, Resource resource, ItemProvider provider)
        {
            this.ExecuteResourceResolver(itemId, itemType, resource, ItemEvent.ExtractedResource, provider);
        }

        private void ExecuteResourceResolver(ItemIdentifier itemId, Type itemType, Resource resource, ItemEvent e, ItemProvider provider)
        {
            this.ResourceResolver(itemId, itemType, resource, e, provider);
        }

        /// <summary>
        /// Returns silently when the item id, item type or resource is null, so no resolver sees
        /// incomplete input. Each resolver then decides through its own ShouldExecute alone; no
        /// ExecutingItemDataResolver event is raised here, so subscribers cannot cancel resource
        /// resolution.
        /// </summary>
        private void ResourceResolver(ItemIdentifier itemId, Type itemType, Resource resource, ItemEvent e, ItemProvider provider)
        {
            if (itemId == null || itemType == null)
            {
                return;
            }

            if (resource == null)
            {
                return;
            }

            // The calling provider's ExecutionContext is used to find resolvers and to cache
            // reflected methods, and is copied onto each resolver that runs.
            var providers = this.GetProvidersForResource(itemType, provider.ExecutionContext);
            foreach (ResourceDataResolverProvider resolverProvider in providers)
            {
                if (resolverProvider.ShouldExecute(itemType, itemId, resource, e))
                {
                    // e.ToString() turns the event into the method name, so
                    // ItemEvent.ExtractedResource looks for a public method called
                    // ExtractedResource; a null result means the resolver has no such method of
                    // its own and it is skipped.
                    var methodInfo = this.GetResourceDataResolverProviderMethod(resolverProvider, e.ToString(), provider.ExecutionContext);
                    if (methodInfo != null)
                    {
                        // Set before invoking so the resolver can reach the calling item provider
                        // and its context while it runs; nothing here resets them afterwards.
                        resolverProvider.CurrentItemProvider = provider;
                        resolverProvider.ExecutionContext = provider.ExecutionContext;
                        // Arguments go in as item type, id and resource, so the reflected method
                        // must take them in that order.
                        methodInfo.Invoke(resolverProvider, new object[] { itemType, itemId, resource });
                    }
                }
            }
        }

        /// <summary>
        /// Null items are ignored. Resolvers are looked up with the item's runtime type, so one is
        /// picked only if its ResolvableTypes contains that type itself.
        /// </summary>
        private void ExecuteResolver(Item item, ItemEvent e, ItemProvider provider)
        {
            if (item == null)
            {
                return;
            }

            var providers = this.GetProvidersForType(item.GetType(), provider.ExecutionContext);
            foreach (ItemDataResolverProvider resolverProvider in providers)
            {
                // The veto check, and with it the event, runs before the event kind is looked at,
                // so subscribers are told even about resource events that are skipped below.
                if (this.ShouldExecute(item, resolverProvider, e))
                {
                    resolverProvider.CurrentItemProvider = provider;
                    resolverProvider.ExecutionContext = provider.ExecutionContext;

                    // Resource resolvers have to be handled separately
                    switch (e)
                    {
                        case ItemEvent.PackagingResource:
                        case ItemEvent.PackagedResource:
                        case ItemEvent.ExtractingResource:
                        case ItemEvent.ExtractedResource:
                            // Resource events are handled by ResourceResolver; continue moves on
                            // to the next resolver without calling any item method.
                            continue;

                        // Each remaining case calls the resolver method named like the event; an
                        // event outside these cases matches nothing and no method is called.
                        case ItemEvent.Packaging:
                            resolverProvider.Packaging(item);
                            break;

                        case ItemEvent.Packaged:
                            resolverProvider.Packaged(item);
                            break;

                        case ItemEvent.Extracting:
                            resolverProvider.Extracting(item);
                            break;

                        case ItemEvent.Extracted:
                            resolverProvider.Extracted(item);
                            break;

                        case ItemEvent.PostProcessing:
                            resolverProvider.PostProcessing(item);
                            break;

                        case ItemEvent.PostProcessed:
                            resolverProvider.PostProcessed(item);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The lookup result is stored per resolver type and method name, under a key such as
        /// "ResMgr.GetResourceDataResolverProviderMethod-" plus the type plus "-PackagingResource",
        /// so reflection runs once per pair for the context.
        /// </summary>
        private MethodInfo GetResourceDataResolverProviderMethod(ResourceDataResolverProvider resolverProvider, string methodName, ExecutionContext ctx)
        {
            Type type = resolverProvider.GetType();
            return (MethodInfo)ctx.ContextCache.GetOrAdd("ResMgr.GetResourceDataResolverProviderMethod-" + type + "-" + methodName, k =>
            {
                                               MethodInfo begins = type.GetMethod(methodName);
                                               // This is a pretty basic case but it ensures that no virtual methods are executed that are just coming
                                               // from the standard provider base.
                                               // This will return a method if the derived type has overwritten the base method but will return null
                                               // otherwise.
                                               if (begins != null && begins.DeclaringType != null && !begins.DeclaringType.ToString().StartsWith("Umbraco.Courier.Core"))
                                               {
                                                   return begins;
                                               }

                                               return null;
                                           });
        }


        /// <summary>
        /// Two gates in order: the resolver's own ShouldExecute, then the event, so subscribers
        /// only hear about resolvers that already agreed to run. Returns true unless a subscriber
        /// set Cancel.
        /// </summary>
        private bool ShouldExecute(Item item, ItemDataResolverProvider provider, ItemEvent e)
        {
            var providerExecute = provider.ShouldExecute(item, e);
            if (!providerExecute)
            {
                return false;
            }

            // The args carry the item's id, the item, the event and the resolver, so a handler can
            // cancel one resolver rather than the whole item.
            var e2 = new ItemDataResolverEventArgs(item.ItemId, item, e, provider);

            this.OnExecutingItemDataResolver(e2);

            var cancel = e2.Cancel;
            return !cancel;
        }

        private IEnumerable<ItemDataResolverProvider> GetProvidersForType(Type itemType, ExecutionContext ctx)
        {
            // Cached under a key built from the item type; ToList fixes the filtered set at first
            // use, so later calls for the same type in this context reuse that first list.
            return (IEnumerable<ItemDataResolverProvider>)ctx.ContextCache.GetOrAdd("ResMgr.GetProvidersForType-" + itemType, k =>
                {
                    var q = from x in this.GetProviders(ctx)
                            where x.ResolvableTypes.Contains(itemType)
                            select x;
                    return q.ToList();
                });
        }

        private IEnumerable<ResourceDataResolverProvider> GetProvidersForResource(Type itemType, ExecutionContext ctx)
        {
            // Filtered afresh on each call, without the context cache used for item resolvers.
            var q = from x in this.GetResourceProviders(ctx)
                    where x.ResolvableTypes.Contains(itemType)
                    select x;
            return q.ToList();
        }

        private IEnumerable<ItemDataResolverProvider> GetProviders(ExecutionContext ctx)
        {
            return ItemDataResolverProviderCollection.Instance.GetProviders(ctx);
        }

        private IEnumerable<ResourceDataResolverProvider> GetResourceProviders(ExecutionContext ctx)
        {
            return ResourceDataResolverProviderCollection.Instance.GetProviders(ctx);
        }

        #endregion
    }
}
