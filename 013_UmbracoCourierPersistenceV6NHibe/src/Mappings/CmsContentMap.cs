/*
 * Maps CmsContent to cmsContent with a database-generated pk and two many-to-one links, each
 * accessed through its underscore field.
 */
using System.Linq;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using FluentNHibernate.Mapping;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class CmsContentMap : ClassMap<CmsContent>
    {
        public CmsContentMap()
        {
            Table("cmsContent");
            OptimisticLock.None();
            LazyLoad();

            Id(x => x.Pk)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("pk")
                .GeneratedBy.Identity();
            // PropertyRef joins contentType against CmsContentType.UmbracoNode instead of its key.
            // Fetch.Select loads it in a separate query, while the node below is outer-joined into
            // the same query.
            References(x => x.CmsContentType).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Unique().Fetch.Select().Column("contentType").PropertyRef(type => type.UmbracoNode);
            References(x => x.UmbracoNode).Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("nodeId");
        }
    }
}
