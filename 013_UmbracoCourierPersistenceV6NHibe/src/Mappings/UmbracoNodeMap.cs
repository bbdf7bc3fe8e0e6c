/*
 * Maps the UmbracoNode entity onto the umbracoNode table with Fluent NHibernate. It binds the
 * scalar columns and links each node to its parent, its child nodes, its relation rows and a user.
 * Every member is read and written through its underscore-prefixed camel-case field instead of the
 * property. No association cascades, so saving a node never saves anything it links to.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using System;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoNodeMap : ClassMap<UmbracoNode>
    {
        #region Constructors

        public UmbracoNodeMap()
        {
            this.Table("umbracoNode");
            this.OptimisticLock.None();

            this.BatchSize(100);

            // The database assigns the id as an identity column, so NHibernate inserts the row as
            // soon as the node is saved in order to learn the id.
            this.Id((x => x.Id)).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();

            this.Map(x => x.CreateDate).Column("createDate").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Level).Column("level").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.NodeObjectType).Column("nodeObjectType").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Path).Column("path").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.SortOrder).Column("sortOrder").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Text).Column("text").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Trashed).Column("trashed").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.UniqueId).Column("uniqueID").Access.CamelCaseField(Prefix.Underscore);
        
            // This set is inverse, so it never writes parentID. The ParentUmbracoNode reference
            // below shares that column and is what stores a child's parent.
            this.HasMany(x => x.ChildUmbracoNodes).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("parentID");

            this.HasMany(x => x.ParentRelations).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("childId");

            this.HasMany(x => x.ChildRelations).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("parentId");

            this.References(x => x.User).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().LazyLoad().Nullable().Column("nodeUser");

            this.References(x => x.ParentUmbracoNode).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().Unique().Columns(new[] { "parentID" });
        }
        #endregion
    }
}
