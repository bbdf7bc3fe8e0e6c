/*
 * Maps UmbracoRelationType onto the umbracoRelationType table and owns the set of relations of
 * each type.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoRelationTypeMap : ClassMap<UmbracoRelationType>
    {
        #region Constructors

        public UmbracoRelationTypeMap()
        {
            this.Table("umbracoRelationType");
            this.OptimisticLock.None();
            this.LazyLoad();
            this.BatchSize(100);

            this.Id((x => x.Id)).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            this.Map(x => x.Alias).Column("alias").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.ChildObjectType).Column("childObjectType").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Dual).Column("dual").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Name).Column("name").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.ParentObjectType).Column("parentObjectType").Access.CamelCaseField(Prefix.Underscore);

            // The flag is checked once, when this map is built. If it is false, UniqueId is left
            // out of the mapping and is neither loaded nor saved.
            if (UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds)
                this.Map(x => x.UniqueId).Column("typeUniqueId").Access.CamelCaseField(Prefix.Underscore);

            // AllDeleteOrphan makes saves and deletes of a type flow to its relations. Deleting a
            // type deletes every relation pointing at it, and removing a relation from this set
            // deletes that row.
            this.HasMany(x => x.UmbracoRelations).Access.CamelCaseField(Prefix.Underscore).Cascade.AllDeleteOrphan().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("relType");
        }
        #endregion
    }
}
