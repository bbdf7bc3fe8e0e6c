/*
 * Maps UmbracoUser2NodePermission onto the umbracoUser2NodePermission table, where node id,
 * permission and user id together form the only identity. Nothing is generated, so all three
 * fields must be set before the entity is saved.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using System;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoUser2NodePermissionMap : ClassMap<UmbracoUser2NodePermission>
    {
        #region Constructors

        public UmbracoUser2NodePermissionMap()
        {
            this.Table("umbracoUser2NodePermission");
            this.OptimisticLock.None();

            this.LazyLoad();
            this.BatchSize(100);

            // Each KeyProperty adds one column to the composite key. NHibernate compares these
            // keys through the entity's Equals and GetHashCode, which are expected to use all
            // three fields.
            this.CompositeId().KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2NodePermission, object>>)(x => x.NodeId), delegate(KeyPropertyPart x)
                                                                                                                                           {
                                                                                                                                               x.Access.CamelCaseField(Prefix.Underscore).ColumnName("nodeId");
                                                                                                                                           }
            ).KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2NodePermission, object>>)(x => x.Permission), delegate(KeyPropertyPart x)
                                                                                                                               {
                                                                                                                                   // Because the permission value is part of the key, a
                                                                                                                                   // user with two permissions on one node has two
                                                                                                                                   // rows. For example, node 10 and user 3 would appear
                                                                                                                                   // twice with different permission values. Changing a
                                                                                                                                   // permission means deleting its row and saving a new
                                                                                                                                   // one.
                                                                                                                                   x.Access.CamelCaseField(Prefix.Underscore).ColumnName("permission");
                                                                                                                               }
            ).KeyProperty((System.Linq.Expressions.Expression<Func<UmbracoUser2NodePermission, object>>)(x => x.UserId), delegate(KeyPropertyPart x)
                                                                                                                           {
                                                                                                                               x.Access.CamelCaseField(Prefix.Underscore).ColumnName("userId");
                                                                                                                           }
            );
           }
        #endregion
    }
}
