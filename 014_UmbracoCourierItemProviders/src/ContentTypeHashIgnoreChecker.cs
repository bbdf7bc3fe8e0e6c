using Umbraco.Courier.Core;
using System;
using System.Reflection;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Decides whether a property counts toward the hash of a container or content type.
    /// </summary>
    internal class ContentTypeHashIgnoreChecker : IDynamicHashIgnore
    {
        /// <summary>
        /// Method to execute to determine whether to ignore the property for hash creation
        /// </summary>
        /// <param name="property">The property that will be evaluated for whether it should be ignored</param>
        /// <returns>Boolean value based on the logic executed</returns>
        public bool ShouldIgnoreHash(PropertyInfo property)
        {

            // UniqueId counts toward the hash only when content types are transferred by unique
            // id. Every other property is always ignored.
            if (property.Name == "UniqueId" && UmbracoCompatibilityHelper.TransferContentTypesByUniqueIds)
            {
                return false;
            }
            
            return true;

        }
    }
}
