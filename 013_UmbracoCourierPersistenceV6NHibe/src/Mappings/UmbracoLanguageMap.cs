/*
 * Maps umbracoLanguage to UmbracoLanguage, with a database-generated id plus the culture name and
 * ISO code columns, all read through underscore-prefixed backing fields.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class UmbracoLanguageMap : ClassMap<UmbracoLanguage>
    {
        public UmbracoLanguageMap()
        {
            Table("umbracoLanguage");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Identity();
                
            Map(x => x.LanguageCultureName).Column("languageCultureName")
                .Access.CamelCaseField(Prefix.Underscore);
            // The column is spelled languageISOCode while the property is LanguageIsocode, and the
            // explicit column name keeps the two joined.
            Map(x => x.LanguageIsocode).Column("languageISOCode")
                .Access.CamelCaseField(Prefix.Underscore);
        }
    }
}
