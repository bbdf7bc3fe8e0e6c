/*
 * Maps the cmsTagRelationship link table, which joins a node, a property type and a tag, to
 * CmsTagRelationship, with no version checks, lazy proxies and batched proxy loading of up to 100.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsTagRelationshipMap : ClassMap<CmsTagRelationship>
    {
        public CmsTagRelationshipMap()
        {
            Table("cmsTagRelationship");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // No single column identifies a row, so the three ids together form the key. Each id
            // is read and written through its underscore-prefixed field, such as _nodeId for
            // NodeId.
            CompositeId()
                .KeyProperty(x => x.NodeId, x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName("nodeId"))
                .KeyProperty(x => x.PropertyTypeId, x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName("propertyTypeId"))
                .KeyProperty(x => x.TagId, x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName("tagId"));
           

        }
    }
}
