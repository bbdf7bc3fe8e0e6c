/*
 * Maps UmbracoUser onto the umbracoUser table with just its id, email, login and name.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.Mappings
{
    using FluentNHibernate;
    using FluentNHibernate.Mapping;
    using FluentNHibernate.Data;
    using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

    public class UmbracoUserMap : ClassMap<UmbracoUser>
    {
        #region Constructors

        public UmbracoUserMap()
        {
            this.Table("umbracoUser");
            this.OptimisticLock.None();

            this.LazyLoad();

            // UnsavedValue(-1) marks an entity whose Id is -1 as new, so SaveOrUpdate inserts it
            // and the database's identity value replaces the -1. Any other Id, 0 included, is
            // treated as an existing row to update.
            this.Id((x => x.Id)).Access.CamelCaseField(Prefix.Underscore).Column("id").GeneratedBy.Identity().UnsavedValue(-1);

            this.Map(x => x.UserEmail).Column("userEmail").Access.CamelCaseField(Prefix.Underscore);
            this.Map(x => x.UserLogin).Column("userLogin").Access.CamelCaseField(Prefix.Underscore);

            this.Map(x => x.UserName).Column("userName").Access.CamelCaseField(Prefix.Underscore);
        }
        #endregion
    }
}
