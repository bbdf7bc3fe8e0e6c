namespace Umbraco.Courier.Core.Enums
{
    /// <summary>
    /// Which way identifiers are rewritten when an item is converted.
    /// </summary>
    public enum IdentifierReplaceDirection
    {
        FromNodeIdToGuid,
        FromGuidToNodeId,
        FromNodeNameToGuid,
        FromGuidToNodeName,
        // Added for 014 AccessProvider (member names and ids of protected pages).
        FromNameToNodeId,
        FromNodeIdToName,
    }
}
