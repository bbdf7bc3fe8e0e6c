/*
 * Resolve a membership user, taking the given username or else the name of the current request's
 * identity.
 */
using System.Web;
using System.Web.Security;

namespace Umbraco.Forms.Core.Extensions
{
    public static class HttpContextExtensions
    {
        public static MembershipUser GetUserSafe(this HttpContext httpContext, string username = null)
        {
            // A null HttpContext is passed on as null, so the lookup depends only on the username
            // argument.
            return GetUserSafe(httpContext == null ? null : new HttpContextWrapper(httpContext), username);
        }

        public static MembershipUser GetUserSafe(this HttpContextBase httpContext, string username = null)
        {
            // An explicit username wins; the request identity is only consulted when none was
            // supplied.
            if (string.IsNullOrEmpty(username))
            {
                if (httpContext != null && httpContext.User != null && httpContext.User.Identity != null)
                {
                    username = httpContext.User.Identity.Name;
                }
            }

            // An empty name that came in as an argument still goes on to the membership lookup.
            if (username == null)
                return null;

            return Membership.GetUser(username);
        }
    }
}
