/*
 * Maps the umbracoAppTree table to UmbracoAppTree, one row per tree within an app. Each row is
 * keyed by the pair of app alias and tree alias, with nine plain columns for the tree's handler
 * type and assembly, icons, title, sort order and its initialize and silent settings.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class UmbracoAppTreeMap : ClassMap<UmbracoAppTree>
    {
        public UmbracoAppTreeMap()
        {
            Table("umbracoAppTree");
            OptimisticLock.None();
            // No class batch size is set here, so each lazy tree proxy is fetched by its own
            // query.
            LazyLoad();
            // appAlias is part of the key and is also the column that UmbracoAppMap uses for its
            // inverse set of trees, so moving a tree to another app changes its identity.
            CompositeId()
                .KeyProperty(x => x.AppAlias, x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName("appAlias"))
                .KeyProperty(x => x.TreeAlias, x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName("treeAlias"));
                
            Map(x => x.Action).Column("action").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeHandlerAssembly).Column("treeHandlerAssembly").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeHandlerType).Column("treeHandlerType").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeIconClosed).Column("treeIconClosed").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeIconOpen).Column("treeIconOpen").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeInitialize).Column("treeInitialize").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeSilent).Column("treeSilent").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeSortOrder).Column("treeSortOrder").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.TreeTitle).Column("treeTitle").Access.CamelCaseField(Prefix.Underscore);
          
            

        }
    }
}
