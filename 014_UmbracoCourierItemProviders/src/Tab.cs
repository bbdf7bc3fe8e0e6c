/*
 * A tab on a content type: caption text, sort order, unique id and owning type alias.
 */
using System;

namespace Umbraco.Courier.ItemProviders
{
    public class Tab
    {
        public string ContentTypeAlias { get; set; }
        public int SortOrder { get; set; }
        public string Text { get; set; }
        public Guid UniqueId { get; set; }
    }
}
