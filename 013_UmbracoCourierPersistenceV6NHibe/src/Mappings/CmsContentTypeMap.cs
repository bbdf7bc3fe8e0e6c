/*
 * Maps the CmsContentType entity onto the cmsContentType table for FluentNHibernate, reading and
 * writing each property through its underscore-prefixed camelCase field. The row's own key is the
 * identity column pk, but every collection is joined on the nodeId value instead, and nodeId is
 * written only through the UmbracoNode reference.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using global::FluentNHibernate.Mapping;
    using global::Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class CmsContentTypeMap : ClassMap<CmsContentType>
    {

        public CmsContentTypeMap()
        {
                   Table("cmsContentType");
            // No version or old-value check is added to updates of this entity.
            OptimisticLock.None();
            LazyLoad();
            // Uninitialized lazy proxies of this entity are loaded up to 100 per query.
            BatchSize(100);
            Id(x => x.Pk).Access.CamelCaseField(Prefix.Underscore).Column("pk").GeneratedBy.Identity();
            // ReadOnly because the UmbracoNode reference maps the same nodeId column, and
            // NHibernate allows only one writable mapping per column.
            Map(x => x.NodeId).Column("nodeId").Access.CamelCaseField(Prefix.Underscore).ReadOnly();
            Map(x => x.Alias).Column("alias").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Description).Column("description").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Icon).Column("icon").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Thumbnail).Column("thumbnail").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.AllowAtRoot).Column("allowAtRoot").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.IsContainer).Column("isContainer").Access.CamelCaseField(Prefix.Underscore);


            // Child rows match on NodeId, not Pk: a type with Pk 5 and NodeId 1050 owns the rows
            // whose Id is 1050. The collection is inverse with no cascade, so saving this entity
            // never writes these rows.
            HasMany(x => x.AllowedContentTypes).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("Id").PropertyRef("NodeId");


            HasMany(x => x.PropertyGroups).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("contenttypeNodeId").PropertyRef("NodeId");


            HasMany(x => x.PropertyTypes).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("contentTypeId").PropertyRef("NodeId");


            HasMany(x => x.CmsDocumentTypes).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("contentTypeNodeId").PropertyRef("NodeId");

            // Saving or updating a content type also saves its node, and loading one joins the
            // node into the same query.
            References(x => x.UmbracoNode).Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("nodeId");


            // Holds the relation rows where this type is the child.
            HasMany(x => x.ParentRelations).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("childContentTypeId").PropertyRef("NodeId");


            // Holds the relation rows where this type is the parent.
            HasMany(x => x.ChildRelations).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("parentContentTypeId").PropertyRef("NodeId");

        }

    }

}
