/*
 * Internal provider contract in which compare, deserialize, extract and package each come as a
 * plain method and a Handle-prefixed one.
 */
namespace Umbraco.Courier.Core
{
    internal interface IItemProvider
    {
        ItemConflictCollection Compare(Item item);
        Item Deserialize(ItemIdentifier id, byte[] byteArray);
        Item Extract(Item item);
        ItemConflictCollection HandleCompare(Item item);
        Item HandleDeserialize(ItemIdentifier id, byte[] byteArray);
        Item HandleExtract(Item item);
        Item HandlePack(ItemIdentifier id);
        Item Package(ItemIdentifier id);
    }
}
