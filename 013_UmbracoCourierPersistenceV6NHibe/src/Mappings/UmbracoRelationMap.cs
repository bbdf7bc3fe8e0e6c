/*
 * Maps UmbracoRelation onto the umbracoRelation table and loads each relation's type along with
 * it.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoRelationMap : ClassMap<UmbracoRelation>
    {
        #region Constructors

        public UmbracoRelationMap()
        {
            this.Table("umbracoRelation");
            this.OptimisticLock.None();

            this.LazyLoad();
            this.BatchSize(100);

            this.Id((x => x.Id)).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            this.Map(x => x.Comment).Column("comment").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.Datetime).Column("datetime").Access.CamelCaseField(Prefix.Underscore);

            // ParentId and ChildId are stored as bare values, not references. These values are
            // what set the row's parentId and childId, because the node's inverse collections
            // never write them.
            this.Map(x => x.ParentId).Column("parentId").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.ChildId).Column("childId").Access.CamelCaseField(Prefix.Underscore);
            
            // An outer join loads the relation type in the same query as the relation, so reading
            // UmbracoRelationType needs no second round trip.
            this.References(x => x.UmbracoRelationType).Access.CamelCaseField(Prefix.Underscore).Fetch.Join().Columns("relType");
        }
        #endregion
    }
}
