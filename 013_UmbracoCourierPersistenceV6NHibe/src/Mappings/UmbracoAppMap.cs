/*
 * Maps umbracoApp to UmbracoApp, keyed by its alias. It has four display columns and two lazy
 * inverse sets: the app's trees and its user links.
 */
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    public class UmbracoAppMap : ClassMap<UmbracoApp>
    {
        public UmbracoAppMap()
        {
            Table("umbracoApp");
            OptimisticLock.None();
            LazyLoad();
            BatchSize(100);
            // The key is assigned, not generated, so appAlias must be set on the entity before it
            // is saved.
            Id(x => x.AppAlias)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("appAlias")
                .GeneratedBy.Assigned();

            Map(x => x.AppIcon).Column("appIcon")
                .Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.AppInitWithTreeAlias).Column("appInitWithTreeAlias")
                .Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.AppName).Column("appName")
                .Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.SortOrder).Column("sortOrder")
                .Access.CamelCaseField(Prefix.Underscore);
            
            // This set matches the appAlias key column of UmbracoAppTreeMap. Because it is
            // inverse, the trees own the link, and adding one to this set writes nothing by
            // itself.
            HasMany(x => x.UmbracoAppTrees)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .BatchSize(100)
                .AsSet()
                .Inverse()
                .LazyLoad()
                .KeyColumns.Add("appAlias");
                
            // The user links use the column app, not appAlias, as their foreign key back to this
            // app.
            HasMany(x => x.UmbracoUser2apps)
                .Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .BatchSize(100)
                .AsSet()
                .Inverse()
                .LazyLoad()
                .KeyColumns.Add("app");
        }
    }
}
