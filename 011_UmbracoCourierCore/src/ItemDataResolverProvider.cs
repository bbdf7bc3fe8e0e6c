/*
 * Base classes for resolvers that hook into an item's extract, package and post-process steps.
 * Each hook is an empty virtual method. The generic subclass limits the resolver to a single item
 * type: it seals the Item-based hooks and makes each one cast and forward to a strongly typed
 * overload.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core
{
    public abstract class ItemDataResolverProvider : ProviderBase
    {
        /// <summary>
        /// Each instance gets a new random Id, so two instances of the same resolver never share an
        /// Id.
        /// </summary>
        protected ItemDataResolverProvider()
        {
            Id = Guid.NewGuid();
            Name = GetType().FullName;
            Description = Name + " Item Data Resolver";
        }

        /// <summary>
        /// The item types this resolver handles.
        /// </summary>
        public abstract List<Type> ResolvableTypes { get; }
        
        public ItemProvider CurrentItemProvider { get; set; }

        public virtual void Extracting(Item item) { }

        public virtual void Extracted(Item item) { }

        public virtual void Packaging(Item item) { }

        public virtual void Packaged(Item item) { }

        public virtual void PostProcessing(Item item) { }

        public virtual void PostProcessed(Item item) { }

        /// <summary>
        /// This is an explicit flag that a Resolver may wish to disable it's ability to run in an async manner for certain requests
        /// </summary>
        public bool AllowAsync = true;

        /// <summary>
        /// Each resolver decides for itself whether to run for a given item and event.
        /// </summary>
        public abstract bool ShouldExecute(Item item, ItemEvent itemEvent);
    }

    public abstract class ItemDataResolverProvider<TItem> : ItemDataResolverProvider where TItem : Item
    {
        public override sealed List<Type> ResolvableTypes
        {
            // Returns a new single-element list on every get, so callers can change it without
            // affecting the resolver.
            get { return new List<Type> {typeof (TItem)}; }
        }

        /// <summary>
        /// The default typed overloads call the base class's empty hook directly, so they do
        /// nothing and do not loop back into the sealed overrides.
        /// </summary>
        public virtual void Extracting(TItem item) { base.Extracting(item); }
        public virtual void Extracted(TItem item) { base.Extracted(item); }
        public virtual void Packaging(TItem item) { base.Packaging(item); }
        public virtual void Packaged(TItem item) { base.Packaged(item); }
        public virtual void PostProcessing(TItem item) { base.PostProcessing(item); }
        public virtual void PostProcessed(TItem item) { base.PostProcessed(item); }

        /// <summary>
        /// The direct cast throws InvalidCastException if the item is not a TItem.
        /// </summary>
        public sealed override void Extracting(Item item)
        {
            this.Extracting((TItem)item);
        }

        public sealed override void Extracted(Item item)
        {
            this.Extracted((TItem)item);
        }

        public sealed override void Packaging(Item item)
        {
            this.Packaging((TItem)item);
        }

        public sealed override void Packaged(Item item)
        {
            this.Packaged((TItem)item);
        }

        public sealed override void PostProcessing(Item item)
        {
            this.PostProcessing((TItem)item);
        }

        public sealed override void PostProcessed(Item item)
        {
            this.PostProcessed((TItem)item);
        }
    }
}
