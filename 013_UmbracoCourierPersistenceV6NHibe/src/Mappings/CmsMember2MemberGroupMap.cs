/*
 * Maps the link between members and member groups in cmsMember2MemberGroup. Both columns together
 * form the key, and no other fields are mapped.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;


namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsMember2MemberGroupMap : ClassMap<CmsMember2MemberGroup>
  {
    public CmsMember2MemberGroupMap()
    {
      Table("cmsMember2MemberGroup");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      // The Member and MemberGroup pair is the key, so a member can be linked to each group at
      // most once.
      CompositeId()
        .KeyProperty(x => x.MemberId, x => { x.Access.CamelCaseField(Prefix.Underscore).ColumnName("Member"); }) // member id
        .KeyProperty(x => x.NodeId, x => { x.Access.CamelCaseField(Prefix.Underscore).ColumnName("MemberGroup"); })
        ;

    }
  }
}
