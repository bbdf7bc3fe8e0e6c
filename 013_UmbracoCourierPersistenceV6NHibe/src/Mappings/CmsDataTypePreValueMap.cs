/*
 * Maps data type pre-values to cmsDataTypePreValues with an identity key and plain columns. Here
 * datatypeNodeId is a plain integer, and the data type's inverse set reads rows through it.
 */
using FluentNHibernate.Conventions;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsDataTypePreValueMap : ClassMap<CmsDataTypePreValue>
  {
    public CmsDataTypePreValueMap()
    {
      Table("cmsDataTypePreValues");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
      Map(x => x.Alias).Column("alias").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.DatatypeNodeId).Column("datatypeNodeId").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.Sortorder).Column("sortorder").Access.CamelCaseField(Prefix.Underscore);
      // StringClob lets value hold text longer than the default length of a string column.
      Map(x => x.Value).CustomType("StringClob").Column("value").Access.CamelCaseField(Prefix.Underscore);
    }
  }
}
