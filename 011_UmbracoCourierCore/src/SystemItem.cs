namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Plain data holder for an item listed in the system tree; all members are settable with no
    /// validation.
    /// </summary>
    public class SystemItem
    {
        public SystemItem() { }

        public string Description { get; set; }

        public bool HasChildren { get; set; }

        /// <summary>
        /// Gets or sets Icon.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public ItemIdentifier ItemId { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Ordering value for display among siblings; nothing here enforces uniqueness.
        /// </summary>
        public int SortOrder { get; set; }
    }
}
