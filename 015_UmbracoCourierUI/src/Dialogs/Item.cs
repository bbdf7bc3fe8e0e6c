/*
 * Plain value type holding an item's name, id, status and hash as strings.
 */
namespace Umbraco.Courier.UI.Dialogs
{
    public struct Item
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Status { get; set; }
        public string Hash { get; set; }
    }
}
