using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsMemberMap : ClassMap<CmsMember>
    {
        public CmsMemberMap()
        {
            Table("cmsMember");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // The key is not generated here: Foreign takes it from the referenced UmbracoNode, so
            // that node must be set before the member is saved.
            Id(x => x.NodeId).Access.CamelCaseField(Prefix.Underscore).Column("nodeId").GeneratedBy.Foreign("UmbracoNode");
            Map(x => x.Email).Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.LoginName).Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Password).Access.CamelCaseField(Prefix.Underscore);
            // Inverse means the group rows own the link; adding to this set alone writes nothing.
            HasMany(x => x.CmsMember2MemberGroups).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("Member");
            // SaveUpdate cascade saves the node first, which supplies the foreign id above.
            // Not.Update/Not.Insert: nodeId is written by the id mapping above (a second writable nodeId stops NHibernate 5 building the session factory).
            References(x => x.UmbracoNode).Not.Update().Not.Insert().Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("nodeId");
        }
    }
}
