/*
 * Looks up a user by exact login with a LINQ query, returning the first match or null when none
 * exists.
 */
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class UserHelper
    {
        public static UmbracoUser GetUser(string login, ISession session)
        {
            UmbracoUser user = session.Query<UmbracoUser>().FirstOrDefault(x => x.UserLogin == login);
            return user;
        }
    }
}
