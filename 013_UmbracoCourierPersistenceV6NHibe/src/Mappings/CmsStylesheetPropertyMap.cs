/*
 * Maps cmsStylesheetProperty to CmsStylesheetProperty, which shares its nodeId key with an
 * UmbracoNode row and stores an alias, an editor and a value.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsStylesheetPropertyMap : ClassMap<CmsStylesheetProperty>
    {
        public CmsStylesheetPropertyMap()
        {
            Table("cmsStylesheetProperty");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // Same shared-key pattern as the stylesheet map: the cascaded node supplies nodeId, so
            // the reference below stays read-only and the column is written once.
            Id(x => x.NodeId).Access.CamelCaseField(Prefix.Underscore).Column("nodeId").GeneratedBy.Foreign("UmbracoNode");
            Map(x => x.StylesheetPropertyAlias).Column("stylesheetPropertyAlias").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.StylesheetPropertyEditor).Column("stylesheetPropertyEditor").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.StylesheetPropertyValue).Column("stylesheetPropertyValue").Access.CamelCaseField(Prefix.Underscore);
            References(x => x.UmbracoNode).Not.Update().Not.Insert().Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("nodeId");
        }
    }
}
