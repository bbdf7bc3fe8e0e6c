/*
 * Maps cmsStylesheet to CmsStylesheet, a one-to-one extension of an UmbracoNode row sharing its
 * nodeId, holding the file name and the stylesheet text as large text.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsStylesheetMap : ClassMap<CmsStylesheet>
    {
        public CmsStylesheetMap()
        {
            Table("cmsStylesheet");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // The key is copied from UmbracoNode on save, so a stylesheet needs its node set
            // before it is saved.
            Id(x => x.NodeId).Access.CamelCaseField(Prefix.Underscore).Column("nodeId").GeneratedBy.Foreign("UmbracoNode");
            Map(x => x.Content).CustomType("StringClob").Column("content").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.Filename).Column("filename").Access.CamelCaseField(Prefix.Underscore);
            References(x => x.UmbracoNode).Not.Update().Not.Insert().Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("nodeId");
        }
    }
}
