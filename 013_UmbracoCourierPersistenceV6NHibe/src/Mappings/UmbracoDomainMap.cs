/*
 * Maps umbracoDomains to UmbracoDomain: an identity id, the domain name, its default language
 * value and the node the domain is rooted at.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class UmbracoDomainMap : ClassMap<UmbracoDomain>
    {
        public UmbracoDomainMap()
        {
            Table("umbracoDomains");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Identity();
                
            Map(x => x.DomainDefaultLanguage).Column("domainDefaultLanguage")
                .Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.DomainName).Column("domainName")
                .Access.CamelCaseField(Prefix.Underscore);


            // The root node is read from domainRootStructureID. It is loaded by a separate select
            // when accessed and is never saved along with the domain.
            References(x => x.UmbracoNode)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .Columns("domainRootStructureID");

        }
    }
}
