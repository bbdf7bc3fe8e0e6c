using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Indicates the use of an ItemCrudProvider to process item features on an item. This attribute can only be used in inherited items.
    /// </summary>
    /// <remarks>This function is used only in inherited items.</remarks>
    /// <example><code>
    /// [ItemCrud(typeof(Item), typeof(ItemCrudProvider))]
    /// </code></example>
    /// <seealso cref="Umbraco.Courier.Core.Item"/>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)] 
    public class ItemCrudAttribute : Attribute
    {
        /// <summary>
        /// Item attribute determines the use of a particular item crud action
        /// </summary>
        /// <param name="itemType">Type of item.</param>
        /// <param name="itemPersistenceProviderType">The type of item crud action to be performed</param>
        public ItemCrudAttribute(Type itemType, Type itemPersistenceProviderType)
        {
            // The argument order in the constructor is item type first, then provider type, which
            // is the reverse of this assignment order.
            this.ItemPersistenceProvider = itemPersistenceProviderType;
            this.ItemType = itemType;
        }

        /// <summary>
        /// Gets or sets type of item.
        /// </summary>
        /// <value>The type of the item.</value>
        public Type ItemPersistenceProvider { get; set; }

        /// <summary>
        /// Gets or sets type of item.
        /// </summary>
        /// <value>The type of the item.</value>
        public Type ItemType { get; set; }
    }
}
