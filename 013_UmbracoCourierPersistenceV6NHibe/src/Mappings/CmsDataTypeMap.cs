/*
 * Maps the data type entity to the cmsDataType table with Fluent NHibernate. The table has a
 * database-generated key and a read-only nodeId column that the node reference also uses. The set
 * of pre-values loads lazily and is joined on nodeId rather than on the primary key.
 */
using System.Data;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsDataTypeMap : ClassMap<CmsDataType>
  {
    public CmsDataTypeMap()
    {
      Table("cmsDataType");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      Id(x => x.Pk).Access.CamelCaseField(Prefix.Underscore).Column("pk").GeneratedBy.Identity();
      // This is read-only because the UmbracoNode reference below also writes nodeId, and two
      // writable mappings of one column would make inserts name it twice.
      Map(x => x.NodeId).Column("nodeId").Access.CamelCaseField(Prefix.Underscore).ReadOnly();
      Map(x => x.PropertyEditorAlias).Column("propertyEditorAlias").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.DbType).Column("dbType").Access.CamelCaseField(Prefix.Underscore);
      References(x => x.UmbracoNode).Access.CamelCaseField(Prefix.Underscore).Cascade.SaveUpdate().Unique().Fetch.Join().Column("nodeId");
      // Inverse means each pre-value row holds the link. PropertyRef matches datatypeNodeId
      // against NodeId instead of Pk.
      HasMany(x => x.PreValues).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("datatypeNodeId").PropertyRef("NodeId");
    }
  }
}
