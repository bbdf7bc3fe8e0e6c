/*
 * Maps cmsPreviewXml to CmsPreviewXml, keyed by the pair of nodeId and versionId, with a timestamp
 * and an XML body stored as large text.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsPreviewXmlMap : ClassMap<CmsPreviewXml>
    {
        public CmsPreviewXmlMap()
        {
            Table("cmsPreviewXml");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // No generator is set, so both key parts must be filled before saving, and each node
            // and version pair names one row.
            CompositeId().KeyProperty(x => x.NodeId, x => {
                x.Access.CamelCaseField(Prefix.Underscore).ColumnName("nodeId");
            })
            .KeyProperty(x => x.VersionId, x => {
                x.Access.CamelCaseField(Prefix.Underscore).ColumnName("versionId");
            });
            Map(x => x.Timestamp).Column("timestamp").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Xml).CustomType("StringClob").Column("xml").Access.CamelCaseField(Prefix.Underscore);
        }
    }
}
