/*
 * Internal contract pairing an item's string id with a provider Guid.
 */
using System;

namespace Umbraco.Courier.Core
{
    internal interface IItemIdentifier
    {
        string Id { get; set; }
        Guid ProviderId { get; set; }
    }
}
