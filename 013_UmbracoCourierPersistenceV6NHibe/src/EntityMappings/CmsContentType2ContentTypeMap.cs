/*
 * Maps the cmsContentType2ContentType link table to CmsContentType2ContentType. Each row pairs a
 * child content type with a parent content type, and the mapping uses a two-column composite key
 * and two read-only references.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityMappings {
    using EntityClasses;
    using FluentNHibernate.Mapping;

    public class CmsContentType2ContentTypeMap : ClassMap<CmsContentType2ContentType> {
        public CmsContentType2ContentTypeMap() {

            Table("cmsContentType2ContentType");

            // No version or dirty-column check is added to updates or deletes of these rows.
            OptimisticLock.None();

            LazyLoad();
            // When one uninitialized proxy of this type is loaded, up to 100 pending ones are
            // fetched in the same query.
            BatchSize(100);

            CompositeId()
                .KeyProperty(x => x.ChildId, x => {
                        x.Access.CamelCaseField(Prefix.Underscore);
                        x.ColumnName("childContentTypeId");
                    })
                .KeyProperty(x => x.ParentId, x => {
                        x.Access.CamelCaseField(Prefix.Underscore);
                        x.ColumnName("parentContentTypeId");
                    });

            // The same column already backs the composite key, so the reference is ReadOnly to
            // keep NHibernate from writing it twice. PropertyRef matches the column against the
            // referenced entity's UmbracoNode rather than its primary key, and Fetch.Select loads
            // that entity with a separate query.
            References(x => x.ChildContentType)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None().Fetch.Select().LazyLoad().Column("childContentTypeId").PropertyRef(ct => ct.UmbracoNode).ReadOnly();

            References(x => x.ParentContentType)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None().Fetch.Select().LazyLoad().Column("parentContentTypeId").PropertyRef(ct => ct.UmbracoNode).ReadOnly();
        }
    }
}
