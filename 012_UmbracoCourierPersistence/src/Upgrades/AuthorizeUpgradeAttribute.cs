using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Threading;

namespace Umbraco.Courier.Persistence.Upgrades
{
    /// <summary>
    /// An authorize attribute filter to restrict access to the upgrade API
    /// </summary>
    internal class AuthorizeUpgradeAttribute : AuthorizeAttribute  
    {        

        /// <summary>
        /// A ClaimsPrincipal on the thread is judged only by the ServiceUpgrader role claim. Any
        /// other principal falls back to the standard Web API authorization.
        /// </summary>
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            //This allows all requests in when the basic auth header of the request is validated via the App Key from a 
            //trusted domain.
            

            var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
            if (claimsPrincipal != null)
            {
                return claimsPrincipal.HasClaim("Role", "ServiceUpgrader");
            }

            return base.IsAuthorized(actionContext);
        }
    }
}
