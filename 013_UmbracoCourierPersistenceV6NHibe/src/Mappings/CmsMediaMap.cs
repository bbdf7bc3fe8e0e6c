/*
 * Maps cmsMedia rows to CmsMedia, keyed by versionId. It maps the media path and node id, plus a
 * read-only link to the content version that shares that versionId.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings {
    using EntityClasses;
    using FluentNHibernate.Mapping;

    public class CmsMediaMap : ClassMap<CmsMedia> {
        public CmsMediaMap() {
            Table("cmsMedia");

            OptimisticLock.None();

            LazyLoad();
            BatchSize(100);

            // With an assigned generator, the caller must set VersionId before saving, because
            // NHibernate generates no value.
            Id(x => x.VersionId)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("versionId")
                .GeneratedBy.Assigned();
            Map(x => x.MediaPath, "mediaPath")
                .Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.NodeId, "nodeId")
                .Access.CamelCaseField(Prefix.Underscore);

            // Fetch.Join loads the version in the same query through an outer join, matched on its
            // VersionId property. The reference is ReadOnly because versionId is already written
            // as the id.
            References(x => x.ContentVersion)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None().Unique().Fetch.Join().Column("versionId").PropertyRef(x => x.VersionId).ReadOnly();
        }
    }
}
