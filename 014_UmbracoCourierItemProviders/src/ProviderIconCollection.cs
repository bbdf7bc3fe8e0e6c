/*
 * Holds the icon class names that item providers display; TemplateItemProvider, for instance,
 * takes its ProviderIcon from template.
 */
namespace Umbraco.Courier.ItemProviders
{
    public static class ProviderIconCollection
    {
        public const string contentType = "icon-item-arrangement";
        public const string document = "icon-document";
        /// <summary>
        /// document and file share the same icon string.
        /// </summary>
        public const string file = "icon-document";
        public const string macro = "icon-settings-alt";
        public const string mediaFile = "icon-document-dashed-line";
        public const string mediaMovie = "icon-movie";
        public const string mediaMulti = "icon-pictures-alt-2";
        public const string mediaPhoto = "icon-picture";
        public const string template = "icon-newspaper-alt";
        public const string language = "icon-flag-alt";
    }
}
