/*
 * Maps UmbracoRedirectUrl to umbracoRedirectUrl with an assigned Guid id and four not-null
 * columns. Unlike the other maps here, it sets no batch size.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings {
    using EntityClasses;
    using FluentNHibernate.Mapping;

    public class UmbracoRedirectUrlMap : ClassMap<UmbracoRedirectUrl> {
        public UmbracoRedirectUrlMap() {

            Table("umbracoRedirectUrl");

            OptimisticLock.None();

            LazyLoad();

            // With an assigned id, Id must be set before saving. The same value also drives the
            // class's Equals and GetHashCode.
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Assigned();
            // Every column is declared not null, so each property needs a value when the entity is
            // written.
            Map(x => x.CreateDateUtc)
                .Column("createDateUtc").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Url)
                .Column("url").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.ContentKey)
                .Column("contentKey").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.UrlHash)
                .Column("urlHash").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
        }
    }
}
