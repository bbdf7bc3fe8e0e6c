using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Older item contract kept internal; the attribute marks it for removal.
    /// </summary>
    [Obsolete("This will be removed in future versions")]
    internal interface IItem
    {
        DependencyCollection Dependencies { get; set; }
        ItemIdentifier ItemId { get; set; }

        string Name { get; set; }    

        /// <summary>
        /// Gets or sets The name of the provider.
        /// </summary>
        ItemProvider Provider { get; set; }
    }
}
