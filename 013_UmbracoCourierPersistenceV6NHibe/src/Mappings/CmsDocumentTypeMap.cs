/*
 * Maps the link between content types and templates in cmsDocumentType, keyed by the pair of node
 * ids.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsDocumentTypeMap : ClassMap<CmsDocumentType>
  {
    public CmsDocumentTypeMap()
    {
      Table("cmsDocumentType");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      
      // Each pair of content type and template node ids identifies one row, so a pair cannot be
      // stored twice.
      CompositeId()
        .KeyProperty(x => x.NodeId, x => { x.Access.CamelCaseField(Prefix.Underscore).ColumnName("contentTypeNodeId"); }) // content type id
        .KeyProperty(x => x.TemplateNodeId, x => { x.Access.CamelCaseField(Prefix.Underscore).ColumnName("templateNodeId"); })
        ;

      // No column is named here, so the column name comes from the property name.
      Map(x => x.IsDefault).Access.CamelCaseField(Prefix.Underscore);
    }
  }
}
