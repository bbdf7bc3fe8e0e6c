/*
 * Plain data holder for one content property: unique id, alias, data type id, editor alias,
 * database type and untyped value.
 */
using System;

namespace Umbraco.Courier.ItemProviders
{
    public class ContentProperty
    {
        public Guid UniqueId { get; set; }
        public string Alias { get; set; }
        public Guid DataType { get; set; }
        public string PropertyEditorAlias { get; set; }
        public string DBType { get; set; }
        public object Value { get; set; }
    }
}
