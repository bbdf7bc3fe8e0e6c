/*
 * Maps CmsContentTypeAllowedContentType to its table with no single key column; the pair of
 * AllowedId and Id identifies each row.
 */
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using FluentNHibernate.Mapping;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsContentTypeAllowedContentTypeMap : ClassMap<CmsContentTypeAllowedContentType>
    {
        public CmsContentTypeAllowedContentTypeMap()
        {
            Table("cmsContentTypeAllowedContentType");
            OptimisticLock.None();
            LazyLoad();
            // BatchSize(100) lets NHibernate load up to 100 pending lazy instances in one query.
            BatchSize(100);

            CompositeId()
                .KeyProperty(x => x.AllowedId, x => { x.Access.CamelCaseField(Prefix.Underscore).ColumnName("AllowedId"); })
                .KeyProperty(x => x.Id, x => { x.Access.CamelCaseField(Prefix.Underscore).ColumnName("Id"); });
        }
    }
}
