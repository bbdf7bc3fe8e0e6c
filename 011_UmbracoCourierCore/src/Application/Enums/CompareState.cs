/*
 * Five outcomes of a source and destination comparison, including either or both being null.
 */
namespace Umbraco.Courier.Core.Application.Enums
{
    public enum CompareState
    {
        SourceNull,
        DestinationNull,
        BothNull,
        Equal,
        NotEqual,
    }
}
