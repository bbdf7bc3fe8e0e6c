/*
 * Pairs a culture alias with the text value for that culture.
 */
namespace Umbraco.Courier.ItemProviders
{
    public class Translation
    {
        public string CultureAlias { get; set; }
        public string Value { get; set; }
    }
}
