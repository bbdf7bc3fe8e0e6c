namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using System;
    using global::FluentNHibernate.Mapping;
    using global::Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    /// <summary>
    /// Maps content versions, whose property data is keyed by the version id rather than the row
    /// id.
    /// </summary>
    public class CmsContentVersionMap : ClassMap<CmsContentVersion>
    {

        public CmsContentVersionMap()
        {
            Table("cmsContentVersion");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            Map(x => x.VersionDate).Column("VersionDate").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.VersionId).Column("VersionId").Access.CamelCaseField(Prefix.Underscore);
            
            // A compound key mapping causes an ORM failure, so this only uses the content id.
            References(x => x.CmsContent).Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("ContentId").PropertyRef(x => x.UmbracoNode);

            // A list of content versions can be both media contents and base contents so this should not be a fully mapped reference
            if (UmbracoCompatibilityHelper.HasCmsMediaOptimizations)
            {
                // Read-only and ignoring missing rows, because many versions have no media row and
                // VersionId is already written by its own mapping.
                References(x => x.CmsMedia).Access.CamelCaseField(Prefix.Underscore).Nullable().NotFound.Ignore().Cascade.None().Unique().Fetch.Join().Column("VersionId").ReadOnly();
            }


            // PropertyRef joins property data on VersionId, not the identity id, so VersionId must
            // be present before loading.
            HasMany(x => x.CmsPropertyData).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("versionId").PropertyRef("VersionId");

        }

    }

}
