/*
 * Maps the cmsMemberType table to CmsMemberType: a database identity key, three scalar settings
 * and a many-to-one link to an UmbracoNode through the NodeId column.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsMemberTypeMap : ClassMap<CmsMemberType>
    {
        public CmsMemberTypeMap()
        {
            Table("cmsMemberType");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Pk).Access.CamelCaseField(Prefix.Underscore).Column("pk").GeneratedBy.Identity();
            Map(x => x.MemberCanEdit).Column("memberCanEdit").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.PropertytypeId).Column("propertytypeId").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.ViewOnProfile).Column("viewOnProfile").Access.CamelCaseField(Prefix.Underscore);
            // With no cascade, the node must already be saved; a separate select loads it when
            // first touched.
            References(x => x.UmbracoNode).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().Columns("NodeId");
        }
    }
}
