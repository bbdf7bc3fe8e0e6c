namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Resource request representation
    /// </summary>
    public class ResourceRequest
    {
        /// <summary>
        /// Unique itemIdentifier representation for import
        /// </summary>
        public ItemIdentifier ItemId { get; set; }

        /// <summary>
        /// Resource Identifier
        /// </summary>
        public Resource Resource { get; set; }
    }
}
