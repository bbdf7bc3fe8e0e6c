namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using global::FluentNHibernate.Mapping;
    using global::Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class CmsContentXmlMap : ClassMap<CmsContentXml>
    {

        public CmsContentXmlMap()
        {
            Table("cmsContentXml");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // The key is taken from the linked content, so the CmsContent property must be set
            // before saving.
            Id(x => x.NodeId).Access.CamelCaseField(Prefix.Underscore).Column("nodeId").GeneratedBy.Foreign("CmsContent"); // This has a foreign key back to cms content table using nodeId and is therefore constrained
            // StringClob allows XML longer than a normal string column.
            Map(x => x.Xml).CustomType("StringClob").Column("xml").Access.CamelCaseField(Prefix.Underscore);
            HasOne(x => x.CmsContent).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().Constrained();
        }

    }

}
