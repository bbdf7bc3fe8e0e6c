namespace Umbraco.Courier.Core.Enums
{
    /// <summary>
    /// Chooses which side's version wins when an item conflicts.
    /// </summary>
    public enum ItemConflictResolution
    {
        /// <summary>
        /// Uses the item version from whereever the comparison is executing
        /// </summary>
        UseClientVersion,

        /// <summary>
        /// Uses the item from the server the comparison is executing on
        /// </summary>
        UseServerVersion,
    }
}
