/*
 * Plain description of one property on a content type: alias, name, description, data type
 * definition id, tab caption, sort order, validation and mandatory flag. DataTypeDefinitionId and
 * TabCaption are the only non-virtual members.
 */
using System;

namespace Umbraco.Courier.ItemProviders
{
    public class ContentTypeProperty
    {
        public ContentTypeProperty()
        {
        }

        public virtual Guid UniqueId { get; set; }
        public virtual string Alias { get; set; }
        public Guid DataTypeDefinitionId { get; set; }
        public virtual string Description { get; set; }
        public virtual bool Mandatory { get; set; }
        public virtual string Name { get; set; }
        public virtual int SortOrder { get; set; }
        public string TabCaption { get; set; }
        public virtual string Validation { get; set; }
    }
}
