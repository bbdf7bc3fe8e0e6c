/*
 * Maps UmbracoUser2NodeNotify onto the umbracoUser2NodeNotify table, where a row is identified
 * only by its action, node id and user id together. There is no generated id, so all three fields
 * must be set before the entity is saved.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using System;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoUser2NodeNotifyMap : ClassMap<UmbracoUser2NodeNotify>
    {
        #region Constructors

        public UmbracoUser2NodeNotifyMap()
        {
            this.Table("umbracoUser2NodeNotify");
            this.OptimisticLock.None();

            this.LazyLoad();
            this.BatchSize(100);

            // Each KeyProperty adds one column to the composite key. NHibernate compares such keys
            // through the entity's Equals and GetHashCode, so those are expected to cover all
            // three fields.
            this.CompositeId().KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2NodeNotify, object>>)(x => x.Action), delegate(KeyPropertyPart x)
                                                                                                                                           {
                                                                                                                                               // Every column is part of the key, so an existing
                                                                                                                                               // row cannot be edited in place. For example,
                                                                                                                                               // changing the action on the row for node 5 and user
                                                                                                                                               // 2 means deleting that row and saving a new one,
                                                                                                                                               // since NHibernate rejects an altered identifier.
                                                                                                                                               x.Access.CamelCaseField(Prefix.Underscore).ColumnName("action");
                                                                                                                                           }
            ).KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2NodeNotify, object>>)(x => x.NodeId), delegate(KeyPropertyPart x)
                                                                                                                      {
                                                                                                                          x.Access.CamelCaseField(Prefix.Underscore).ColumnName("nodeId");
                                                                                                                      }
            ).KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2NodeNotify, object>>)(x => x.UserId), delegate(KeyPropertyPart x)
                                                                                                                      {
                                                                                                                          x.Access.CamelCaseField(Prefix.Underscore).ColumnName("userId");
                                                                                                                      }
            );
         }
        #endregion
    }
}
