namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Item with security hash representation for publish request
    /// </summary>
    public sealed class ItemWithHash
    {
        /// <summary>
        /// The item being transported
        /// </summary>
        public Item Item { get; set; }

        /// <summary>
        /// Hash security of the sent item
        /// </summary>
        public string Hash { get; set; }
    }
}
