/*
 * Maps UmbracoLog onto the umbracolog table with FluentNHibernate: an identity key and two plain
 * columns, each read and written through its underscore-prefixed field.
 */
using System;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using FluentNHibernate.Mapping;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityMappings
{
    [Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class UmbracoLogMap : ClassMap<UmbracoLog>
    {
        public UmbracoLogMap()
        {
            Table("umbracolog");
            OptimisticLock.None();

            // GeneratedBy.Identity leaves the id to the database on insert, and field access lets
            // NHibernate write _id directly rather than through a property setter.
            Id(x => x.Id)
                .Access.CamelCaseField(Prefix.Underscore)
                .Column("id")
                .GeneratedBy.Identity();
            Map(x => x.LogHeader).Column("logHeader").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.NodeId).Column("nodeId").Access.CamelCaseField(Prefix.Underscore);
        }
    }
}
