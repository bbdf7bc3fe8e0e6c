namespace Umbraco.Courier.Core.Enums
{

    /// <summary>
    /// Defines the conflict type of an item
    /// </summary>
    public enum ItemConflictType
    {
        /// <summary>
        /// Names pair the client-side state with the server-side state; Update means the item
        /// changed on that side and Null means it is absent there.
        /// </summary>
        ClientUpdateServerNull,
        ClientUpdateServerUpdate,
        ClientNullServerUpdate,
        ClientNullServerNull,
        /// <summary>
        /// Used when the comparison itself failed, so no client/server pairing can be stated.
        /// </summary>
        ErrorsOccurred
    }


    /// <summary>
    /// Packaging and Extraction item event types
    /// </summary>
    public enum ItemEvent
    {
        /// <summary>
        /// Values run in start/finish pairs, so each "-ing" member is always followed by its
        /// completed counterpart.
        /// </summary>
        Packaging = 0,
        Packaged,

        Extracting,
        Extracted,

        PostProcessing,
        PostProcessed,

        PackagingResource,
        PackagedResource,

        ExtractingResource,
        ExtractedResource


    }


    /// <summary>
    /// Item match results
    /// </summary>
    public enum ItemMatch
    {
        /// <summary>
        /// The first three members name which side lacks the item; Match and NoMatch need both
        /// sides present.
        /// </summary>
        ServerIsNull,
        ClientIsNull,
        BothIsNull,
        Match,
        NoMatch,
        Error
    }


    /// <summary>
    /// Type of item
    /// </summary>
    public enum ItemType
    {
        Item,
        Dependency
    }


    /// <summary>
    /// NotDefined lets a caller leave the mode unset instead of falling back to one of the other
    /// three.
    /// </summary>
    public enum OverwriteMode
    {
        Always,
        Never,
        Compare,
        NotDefined,
        // Names used by 015's commit dialog: Force overwrites, Queued takes the site default.
        Force = Always,
        Queued = NotDefined
    }


    /// <summary>
    /// Resource transfer order
    /// </summary>
    public enum ResourceExtractionOrder
    {
        /// <summary>
        /// States whether resource files move before or after the item data is extracted at the
        /// target.
        /// </summary>
        BeforeExtraction,
        AfterExtraction,
        // Names used by 014's item providers for extraction before the items.
        First = BeforeExtraction,
        Before = BeforeExtraction
    }
}
