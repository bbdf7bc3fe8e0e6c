/*
 * Maps translated text to cmsLanguageText. Each row has a generated key, a language id, a UniqueId
 * and its value.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsLanguageTextMap : ClassMap<CmsLanguageText>
  {
    public CmsLanguageTextMap()
    {
      Table("cmsLanguageText");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      Id(x => x.Pk).Access.CamelCaseField(Prefix.Underscore).Column("pk").GeneratedBy.Identity();
      Map(x => x.LanguageId).Column("languageId").Access.CamelCaseField(Prefix.Underscore);
      // No column is named here, so the column name comes from the property name.
      Map(x => x.UniqueId).Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.Value).Column("value").Access.CamelCaseField(Prefix.Underscore);
    }
  }
}
