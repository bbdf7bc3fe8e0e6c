/*
 * One named stylesheet property with an alias and a value.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class StylesheetProperty
    {
        public string Alias { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
