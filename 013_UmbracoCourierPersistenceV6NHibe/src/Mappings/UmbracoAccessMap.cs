/*
 * Maps UmbracoAccess to the umbracoAccess table with an assigned Guid id, five not-null columns,
 * and a one-to-many set of rules joined through accessId.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings {
    using EntityClasses;
    using FluentNHibernate.Mapping;

    public class UmbracoAccessMap : ClassMap<UmbracoAccess> {
        public UmbracoAccessMap() {

            Table("umbracoAccess");

            OptimisticLock.None();

            LazyLoad();
            BatchSize(100);

            // With an assigned generator, each record needs its Guid set before it is saved.
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Assigned();
            Map(x => x.CreateDate)
                .Column("createDate").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.LoginNodeId)
                .Column("loginNodeId").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.NoAccessNodeId)
                .Column("noAccessNodeId").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.NodeId)
                .Column("nodeId").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.UpdateDate)
                .Column("updateDate").Not.Nullable().Access.CamelCaseField(Prefix.Underscore);

            // Saves and deletes of the access record cascade to its rules, and a rule taken out of
            // the set is deleted. Inverse leaves writing accessId to the rule side. Rules load
            // lazily in a separate select, and up to 100 pending sets are fetched at a time.
            HasMany(x => x.UmbracoAccessRules)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.AllDeleteOrphan().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad()
                .KeyColumns.Add("accessId");
        }
    }
}
