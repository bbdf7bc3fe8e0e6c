using System.Collections.Concurrent;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    /// <summary>
    /// Looks up back-office users by login name and caches the login-to-id mapping for the
    /// execution context.
    /// </summary>
    public class UserHelper : DataHelperBase
    {
        public UserHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }

        public UmbracoUser GetUser(string login, ISession session)
        {
            // An empty or whitespace login is logged as a warning and returns null; no query is
            // run for it.
            if (string.IsNullOrWhiteSpace(login))
            {
                CourierLogHelper.Warn<UserHelper>("Cannot lookup a user with an empty login name");
                return null;
            }

            // Only logins that were found get cached, so a login that was missing is queried again
            // on every call.
            if (!UserNameToIdCache.ContainsKey(login))
            {
                //if there is no cached user name, then we'll have to do the lookup against the DB directly
                var exists = session.CreateCriteria<UmbracoUser>()
                    .Add(Restrictions.Eq("UserLogin", login))
                    .SetMaxResults(1) //do not want to iterate, could result in a massive performance impact
                    .UniqueResult<UmbracoUser>();

                if (exists == null)
                {
                    return null;
                }

                // The cache is keyed by the login string exactly as passed in, so logins that
                // differ only in case get separate entries.
                UserNameToIdCache[login] = exists.Id;

                return exists;
            }

            //we have the user name cached so lets use the session get method
            return session.Get<UmbracoUser>(UserNameToIdCache[login]);
        }


        private Dictionary<string, int> UserNameToIdCache
        {
            get
            {
                return (Dictionary<string, int>)
                    ExecutionContext.ContextCache.GetOrAdd(
                    typeof(UserHelper).Name + "UserNameToIdCache",
                    x => new Dictionary<string, int>());
            }
        }
    }
}
