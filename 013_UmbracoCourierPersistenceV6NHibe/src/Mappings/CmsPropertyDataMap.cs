/*
 * Maps cmsPropertyData to CmsPropertyData: an identity key, typed value columns (date, int,
 * optional decimal, long text, short text), a version id, and lazy links to a property type and to
 * a node through contentNodeId.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsPropertyDataMap : ClassMap<CmsPropertyData>
    {
        public CmsPropertyDataMap()
        {
            Table("cmsPropertyData");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            Map(x => x.DataDate).Column("dataDate").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.DataInt).Column("dataInt").Access.CamelCaseField(Prefix.Underscore);
            // The decimal column is mapped only when this flag is true, read once as the map is
            // built; when false DataDecimal is never loaded or written.
            if (UmbracoCompatibilityHelper.DecimalDatatypeInDatabase)
                Map(x => x.DataDecimal)
                    .Column("dataDecimal").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.DataNtext).CustomType("StringClob").Column("dataNtext").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.DataNvarchar).Column("dataNvarchar").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.VersionId).Column("versionId").Access.CamelCaseField(Prefix.Underscore);
            // A propertytypeid with no matching row yields a null CmsPropertyType instead of an
            // error.
            References(x => x.CmsPropertyType).Access.CamelCaseField(Prefix.Underscore).Cascade.None().LazyLoad().Fetch.Join().NotFound.Ignore().Columns("propertytypeid");
            References(x => x.UmbracoNode).Access.CamelCaseField(Prefix.Underscore).Cascade.None().LazyLoad().Fetch.Select().Columns("contentNodeId");
        }
    }
}
