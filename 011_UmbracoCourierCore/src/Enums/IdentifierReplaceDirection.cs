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
    }
}
