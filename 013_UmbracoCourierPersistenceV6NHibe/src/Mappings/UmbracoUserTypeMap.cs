/*
 * Maps the umbracoUserType table to UmbracoUserType with FluentNHibernate, reading and writing
 * each property through its underscore-prefixed camel-case field. Rows load lazily in batches of
 * 100 without optimistic locking, and the database generates ids as identity values.
 */
using FluentNHibernate.Mapping;
using System;
using System.ComponentModel;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    public class UmbracoUserTypeMap : ClassMap<UmbracoUserType>
    {
        public UmbracoUserTypeMap()
        {
            Table("umbracoUserType");
            OptimisticLock.None();

            LazyLoad();
            BatchSize(100);

            Id(x => x.Id).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity();
            Map(x => x.UserTypeAlias).Column("userTypeAlias").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.UserTypeDefaultPermissions).Column("userTypeDefaultPermissions").Access.CamelCaseField(Prefix.Underscore);
            Map(x => x.UserTypeName).Column("userTypeName").Access.CamelCaseField(Prefix.Underscore);

            // Users are read through their userType column as a lazy inverse set, so this side
            // never writes that foreign key and saving a user type cascades nothing to its users.
            HasMany(x => x.UmbracoUsers).Access.CamelCaseField(Prefix.Underscore)
                .Cascade.None()
                .Fetch.Select()
                .BatchSize(100)
                .AsSet()
                .Inverse()
                .LazyLoad().KeyColumns.Add("userType");

        }
    }
}
