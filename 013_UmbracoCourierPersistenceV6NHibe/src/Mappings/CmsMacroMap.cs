/*
 * Maps macros to cmsMacro with an identity key, scalar columns for caching, rendering and script
 * settings, and a cascading set of macro properties. The uniqueId column is mapped only when
 * UmbracoCompatibilityHelper.MacrosHaveUniqueIds is true at the moment the map is built. That lets
 * one class serve schemas with and without the column.
 */
using System.Data;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
  public class CmsMacroMap : ClassMap<CmsMacro>
  {
    public CmsMacroMap()
    {
      Table("cmsMacro");
      OptimisticLock.None();
      LazyLoad();
      BatchSize(100);
      Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
      Map(x => x.MacroAlias).Column("macroAlias").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroCacheByPage).Column("macroCacheByPage").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroCachePersonalized).Column("macroCachePersonalized").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroDontRender).Column("macroDontRender").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroName).Column("macroName").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroPython).Column("macroPython").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroRefreshRate).Column("macroRefreshRate").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroScriptAssembly).Column("macroScriptAssembly").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroScriptType).Column("macroScriptType").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroUseInEditor).Column("macroUseInEditor").Access.CamelCaseField(Prefix.Underscore);
      Map(x => x.MacroXslt).Column("macroXSLT").Access.CamelCaseField(Prefix.Underscore);

      // The flag is read once, when the constructor runs. If it is false, UniqueId is neither
      // loaded nor saved.
      if (UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
      {
        Map(x => x.UniqueId).Column("uniqueId").Access.CamelCaseField(Prefix.Underscore);
      }
        
      // AllDeleteOrphan saves, updates and deletes properties along with their macro, and deletes
      // a property once it is removed from the set. Inverse leaves the macro column to each
      // property's CmsMacro reference.
      HasMany(x => x.CmsMacroProperties).Access.CamelCaseField(Prefix.Underscore).Cascade.AllDeleteOrphan().Fetch.Select().BatchSize(100).AsSet().Inverse().LazyLoad().KeyColumns.Add("macro");
    }
  }
}
