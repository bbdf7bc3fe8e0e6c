/*
 * Internal contract for an object exposing a readable and writable ItemIdentifier named ItemId.
 */
namespace Umbraco.Courier.Core
{
    internal interface IDependency
    {
        ItemIdentifier ItemId { get; set; }
    }
}
