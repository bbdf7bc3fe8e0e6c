/*
 * Maps UmbracoUser2app onto the umbracoUser2app table, with one row for each pairing of a user
 * with an application alias. The two columns form the whole identity and no id is generated, so
 * both fields must be set before saving. A row is fetched by passing an instance that holds both.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using System;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoUser2appMap : ClassMap<UmbracoUser2app>
    {
        #region Constructors

        public UmbracoUser2appMap()
        {
            this.Table("umbracoUser2app");
            this.OptimisticLock.None();

            this.LazyLoad();
            this.BatchSize(100);
            
            // The composite key is compared through the entity's Equals and GetHashCode, so those
            // are expected to use both AppAlias and UserId. With those two as the only columns,
            // moving a user to another app means deleting one row and inserting another.
            this.CompositeId().KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2app, object>>)(x => x.AppAlias), delegate(KeyPropertyPart x)
                                                                                                                                      {
                                                                                                                                          // Column app backs AppAlias; the names differ, so
                                                                                                                                          // hand-written SQL must use app.
                                                                                                                                          x.Access.CamelCaseField(Prefix.Underscore).ColumnName("app");
                                                                                                                                      }
            ).KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2app, object>>)(x => x.UserId), delegate(KeyPropertyPart x)
                                                                                                                  {
                                                                                                                      // The column name "user" is a reserved word, so it is
                                                                                                                      // wrapped in backticks and NHibernate quotes it with
                                                                                                                      // the dialect's own quote characters.
                                                                                                                      x.Access.CamelCaseField(Prefix.Underscore).ColumnName("`user`");
                                                                                                                  }
            );
          }
        #endregion
    }
}
