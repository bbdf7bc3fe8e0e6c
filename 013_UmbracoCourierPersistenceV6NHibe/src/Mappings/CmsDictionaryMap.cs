/*
 * Maps dictionary items to cmsDictionary, keyed by a generated pk. The id, key and nullable parent
 * are ordinary columns.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;


namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsDictionaryMap : ClassMap<CmsDictionary>
  {
    public CmsDictionaryMap()
    {
      Table("cmsDictionary");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      Id(x => x.Pk).Access.CamelCaseField(Prefix.Underscore).Column("pk").GeneratedBy.Identity();
      Map(x => x.Id).Column("id").Access.CamelCaseField(Prefix.Underscore);
      // The backticks make NHibernate quote the column name for the dialect in use, because key is
      // a reserved word in SQL.
      Map(x => x.Key).Column("`key`").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.Parent).Column("parent").Access.CamelCaseField(Prefix.Underscore).Nullable();
    }
  }
}
