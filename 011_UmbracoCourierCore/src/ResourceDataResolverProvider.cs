using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// An abstract class used for building a provider to handle extracting and packing of resource data
    /// </summary>
    public abstract class ResourceDataResolverProvider : ProviderBase
    {
        /// <summary>
        /// Public field, on by default; resolvers that must run in order can set it to false.
        /// </summary>
        public bool AllowAsync = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceDataResolverProvider"/> class.
        /// </summary>
        public ResourceDataResolverProvider()
        {
            // A fresh Guid per instance, so the Id differs for each construction and cannot be
            // used to find a resolver across runs.
            Id = Guid.NewGuid();
            Name = GetType().FullName;
            Description = Name + " Resource Data Resolver";
        }

        /// <summary>
        /// Set by the caller before the hooks run; it is null until then.
        /// </summary>
        public ItemProvider CurrentItemProvider { get; set; }

        /// <summary>
        /// Gets types that this resource data resolver applies to
        /// </summary>
        public abstract List<Type> ResolvableTypes { get; }
        
        /// <summary>
        /// Indicates wether or not the resource handler should Execute (qualification)
        /// </summary>
        /// <param name="itemType">The item type affiliated with the resource</param>
        /// <param name="itemId">The itemId affiliated with the resource</param>
        /// <param name="resource">the resource itself (for modification)</param> 
        /// <param name="eventType">indicates the type of event in which the resource handler will execute</param>
		public abstract bool ShouldExecute(Type itemType, ItemIdentifier itemId, Resource resource, ItemEvent eventType);


        /// <summary>
        /// A method executed before an item is Extracted
        /// </summary>
        /// <param name="itemType">The item type affiliated with the resource</param>
        /// <param name="itemId">The itemId affiliated with the resource</param>
        /// <param name="resource">a clone of the resource (for modification)</param>
 		public virtual void ExtractingResource(Type itemType, ItemIdentifier itemId, Resource resource) { }

        /// <summary>
        /// A method executed after an item is Extracted
        /// </summary>
        /// <param name="itemType">The item type affiliated with the resource</param>
        /// <param name="itemId">The itemId affiliated with the resource</param>
        /// <param name="resource">a clone of the resource (for modification)</param>
		public virtual void ExtractedResource(Type itemType, ItemIdentifier itemId, Resource resource) { }

        /// <summary>
        /// A method executed before an item is Packaged
        /// </summary>
        /// <param name="itemType">The item type affiliated with the resource</param>
        /// <param name="itemId">The itemId affiliated with the resource</param>
        /// <param name="resource">a clone of the resource (for modification)</param>
		public virtual void PackagingResource(Type itemType, ItemIdentifier itemId, Resource resource) { }

        /// <summary>
        /// A method executed after an item is Packaged
        /// </summary>
        /// <param name="itemType">The item type affiliated with the resource</param>
        /// <param name="itemId">The itemId affiliated with the resource</param>
        /// <param name="resource">a clone of the resource (for modification)</param>
		public virtual void PackagedResource(Type itemType, ItemIdentifier itemId, Resource resource) { }


    }
}
