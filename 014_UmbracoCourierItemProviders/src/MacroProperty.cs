/*
 * One macro property: unique id, alias, display name, editor alias and sort order.
 */
using System;

namespace Umbraco.Courier.ItemProviders
{
    public class MacroProperty
    {
        public Guid UniqueId { get; set; }
        public string Alias { get; set; }
        public string Name { get; set; }
        public string EditorAlias { get; set; }
        public int SortOrder { get; set; }
    }
}
