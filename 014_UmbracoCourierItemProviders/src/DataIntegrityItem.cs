/*
 * Item that carries a count of invalid data rows, with that count serving as its hash.
 */
using Umbraco.Courier.Core;


namespace Umbraco.Courier.ItemProviders
{
    public class DataIntegrityItem:Item
    {
        public DataIntegrityItem()
        {
        }
        public DataIntegrityItem(string name ,int invalidDataItems)
            : base(new ItemIdentifier(name, ItemProviderIds.DataIntegrityProviderGuid))
        {
            InvalidDataItems = invalidDataItems;
        }
        public int InvalidDataItems { get; set; }
        public override string GetHash()
        {
            // The hash is the count as text, so two items compare equal only when their counts
            // match, e.g. 0 and 0, but not 0 and 3.
            return InvalidDataItems.ToString();
        }
    }
}
