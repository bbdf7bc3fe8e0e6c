/*
 * Maps cmsTemplate to CmsTemplate, keyed by the identity column pk. It holds the alias, the design
 * markup, an optional master column and a unique link to the template's node.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsTemplateMap : ClassMap<CmsTemplate>
    {
        public CmsTemplateMap()
        {
            Table("cmsTemplate");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Pk)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("pk")
                .GeneratedBy.Identity();
                
            Map(x => x.Alias).Column("alias")
                .Access.CamelCaseField(Prefix.Underscore);
            // StringClob stores the design as large text, so long markup is not cut to a normal
            // string length.
            Map(x => x.Design).Column("design").CustomType("StringClob")
                .Access.CamelCaseField(Prefix.Underscore);

            // This is checked once, when the map is built. If the schema has no master column,
            // Master is neither loaded nor saved.
            if (UmbracoCompatibilityHelper.TemplatesUseMasterColumn)
                Map(x => x.Master).Column("master")
                    .Access.CamelCaseField(Prefix.Underscore);

            // Unique on nodeId means each node has at most one template.
            References(x => x.UmbracoNode)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Unique()
                .Fetch.Select()
                .Columns("nodeId");

        }
    }
}
