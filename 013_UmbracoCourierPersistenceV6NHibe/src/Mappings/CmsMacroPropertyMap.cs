/*
 * Maps macro properties to cmsMacroProperty, each linked back to its macro through the macro
 * column. The uniquePropertyId column is mapped only when the compatibility flag allows it.
 */
using System.Data;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsMacroPropertyMap : ClassMap<CmsMacroProperty>
  {

    public CmsMacroPropertyMap()
    {
      Table("cmsMacroProperty");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);

      Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
      Map(x => x.EditorAlias).Column("editorAlias").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroPropertyAlias).Column("macroPropertyAlias").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroPropertyName).Column("macroPropertyName").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroPropertySortOrder).Column("macroPropertySortOrder").Access.CamelCaseField(Prefix.Underscore);

      // This uses the same flag as the macro map, so both maps agree on whether the unique id
      // columns exist.
      if (UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
      {
        Map(x => x.UniqueId).Column("uniquePropertyId").Access.CamelCaseField(Prefix.Underscore);
      }

      // This reference writes the macro column that the macro's inverse set reads. There is no
      // cascade, so saving a property never saves its macro.
      References(x => x.CmsMacro).Access.CamelCaseField(Prefix.Underscore).Cascade.None().Fetch.Select().Columns(new [] { "macro" });
    }
  }
}
