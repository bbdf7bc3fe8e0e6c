/*
 * Maps document versions to cmsDocument, keyed by versionId. Each row links to its content version
 * through that same column and to its content through nodeId.
 */
using System.Data;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsDocumentMap : ClassMap<CmsDocument>
  {
    public CmsDocumentMap()
    {
      Table("cmsDocument");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      // The version Guid is the key and is assigned before the insert, so it matches its content
      // version.
      Id(x => x.VersionId).Access.CamelCaseField(Prefix.Underscore).Column("versionId").GeneratedBy.Assigned();
      Map(x => x.ExpireDate).Column("expireDate").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.Newest).Column("newest").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.Published).Column("published").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.ReleaseDate).Column("releaseDate").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.TemplateId).Column("templateId").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.Text).Column("text").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.UpdateDate).Column("updateDate").Access.CamelCaseField(Prefix.Underscore);
      // The UserId property is stored in the documentUser column, not a column named after it.
      Map(x => x.UserId).Column("documentUser").Access.CamelCaseField(Prefix.Underscore);
      // This is read-only because the Id already writes versionId. The join loads the content
      // version in the same query and matches on its VersionId rather than its key.
      References(x => x.ContentVersion).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Unique().Fetch.Join().Column("versionId").PropertyRef(x => x.VersionId).ReadOnly();
      // The nodeId column is written only through this reference. PropertyRef matches it to the
      // content's UmbracoNode instead of its key, and the content loads with a separate select.
      References(x => x.CmsContent).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Unique().Fetch.Select().Column("nodeId").PropertyRef(x => x.UmbracoNode);
    }
  }
}
