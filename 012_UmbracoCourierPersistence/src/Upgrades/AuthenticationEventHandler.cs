using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Web;

namespace Umbraco.Courier.Persistence.Upgrades
{
    /// <summary>
    /// Hooks every request's AuthenticateRequest. For upgrade-service calls that carry Basic
    /// credentials and the upgrade header, it sets a principal with the ServiceUpgrader role claim
    /// that AuthorizeUpgradeAttribute checks.
    /// </summary>
    public class AuthenticationEventHandler : ApplicationEventHandler
    {
        private const string PortalUrl = "https://www.s1.cloudportal.example/";
        /// <summary>
        /// Host suffixes that send authentication to the matching portal instead of PortalUrl. They
        /// are matched with a case-sensitive EndsWith.
        /// </summary>
        private static readonly List<string> TrustedDomains = new List<string>
                                    {
                                        "cloudportal.example",
                                        "stagingportal.example",
                                        "devportal.example"
                                    };

        /// <summary>
        /// Registers even when Umbraco reports the application as not configured.
        /// </summary>
        protected override bool ExecuteWhenApplicationNotConfigured
        {
            get { return true; }
        }

        protected override void ApplicationStarted(UmbracoApplicationBase umbracoApplication,
                                                   ApplicationContext applicationContext)
        {
            // AuthenticateRequest belongs to each HttpApplication instance, so the handler is
            // attached as each instance initialises rather than once here.
            UmbracoApplicationBase.ApplicationInit += UmbracoApplicationBase_ApplicationInit;
        }

        private void UmbracoApplicationBase_ApplicationInit(object sender, EventArgs e)
        {
            var app = (UmbracoApplicationBase)sender;
            app.AuthenticateRequest += App_AuthenticateRequest;
        }

        private void App_AuthenticateRequest(object sender, EventArgs e)
        {
            var app = (HttpApplication)sender;
            var context = new HttpContextWrapper(app.Context);

            if (context.Request.Url == null) return;

            if (context.Request.Url.IsClientSideRequest()) return;

            //we're only targeting those prefixed requests, this reduces the risk of interupting something scheduled
            //to access a page/endpoint that has something set to always perform during an upgrade
            if (context.Request.Url != null && !context.Request.Url.AbsoluteUri.ToLowerInvariant().Contains("/upgrades/minorversionupgradeservice/")) return;

            //check for basic auth header
            var authHeader = context.Request.Headers["Authorization"];
            // Requests without both headers pass through untouched, leaving the principal as other
            // modules set it.
            if (string.IsNullOrEmpty(authHeader)) return;

            //check for an upgrade operation header
            //this is just a little added bit of security to make sure only authorized requests doing a specific
            //operation can get through based on if basic auth is successful
            var operationHeader = context.Request.Headers["X-UmbracoCoreMinorVersionUpgrade"];
            if (string.IsNullOrEmpty(operationHeader)) return;

            // Parse throws FormatException on a malformed header, and nothing here catches it.
            AuthenticationHeaderValue authHeaderValue = AuthenticationHeaderValue.Parse(authHeader);
            if (authHeaderValue.Scheme.Equals("basic", StringComparison.OrdinalIgnoreCase)
                && authHeaderValue.Parameter != null)
            {
                // The app pool identity is sent as the site id. A null value is sent as an empty
                // string.
                string siteName = Environment.GetEnvironmentVariable("APP_POOL_ID");
                bool validated = AuthenticateUser(authHeaderValue.Parameter, siteName, context.Request.Url.Host);
                
                //if this fails it could be because the app is traversing through localhost which will not work for auth with the
                //rest api - we'll attempt the local user configuration method
                if (!validated)
                {
                    // Falls back to back-office credentials only when the app setting allows it;
                    // otherwise stays false.
                    validated = AuthenticateLocalUser(authHeaderValue.Parameter, validated);
                }

                if (validated)
                {       
                    // No authentication type is given, so IsAuthenticated is false.
                    // AuthorizeUpgradeAttribute looks only at the Role claim.
                    var claimsIdentity = new ClaimsIdentity(new[] { new Claim("Role", "ServiceUpgrader") });
                    var claimsPrincipal = new ClaimsPrincipal(claimsIdentity);
                    context.User = claimsPrincipal;
                    // Set on both because AuthorizeUpgradeAttribute reads Thread.CurrentPrincipal,
                    // not the HTTP context user.
                    Thread.CurrentPrincipal = claimsPrincipal;
                }
            }
        }

        
        /// <summary>
        /// Checks the credentials against the portal chosen from the request host. Any failure,
        /// including bad base64, a missing colon or a network error, is logged and yields false.
        /// </summary>
        private bool AuthenticateUser(string credentials, string siteName, string currentHostUrl)
        {
            try
            {
                //get the credentials from the auth header
                Encoding encoding = Encoding.GetEncoding("iso-8859-1");
                credentials = encoding.GetString(Convert.FromBase64String(credentials));
                // Splits at the first colon, so the password may contain colons: "bob:a:b" gives
                // name "bob" and password "a:b".
                int separator = credentials.IndexOf(':');
                string name = credentials.Substring(0, separator);
                string password = credentials.Substring(separator + 1);

                //check the hostname of the request to determine where we should check for authentication
                var portalRootUrl = TrustedDomains.Any(currentHostUrl.EndsWith)
                    ? "https://" + ConvertHostUrl(currentHostUrl) + "/"
                    : PortalUrl;

                using (var client = new HttpClient())
                {
                    var requestUri = portalRootUrl + "api/WebsiteAccess/PostEnvironmentApproval/";
                    var content = new StringContent(string.Format("siteId={0}&username={1}&password={2}", Uri.EscapeDataString(siteName ?? string.Empty), Uri.EscapeDataString(name), Uri.EscapeDataString(password)), Encoding.UTF8, "application/x-www-form-urlencoded");
                    // Blocks the request thread until the portal answers. Only a 2xx status counts
                    // as approval.
                    var result = client.PostAsync(requestUri, content).Result;
                    return result.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error<AuthenticationEventHandler>("Authenticating the Upgrade failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs only when the "uaas:UseLocalUserForUpgradeAuth" app setting is "true" in any case.
        /// Otherwise it returns the validated value passed in, unchanged.
        /// </summary>
        private bool AuthenticateLocalUser(string credentials, bool validated)
        {
            var useLocalUserForAuth = ConfigurationManager.AppSettings["uaas:UseLocalUserForUpgradeAuth"];
            if (!string.IsNullOrEmpty(useLocalUserForAuth)
                && useLocalUserForAuth.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                //get the credentials from the auth header
                Encoding encoding = Encoding.GetEncoding("iso-8859-1");
                credentials = encoding.GetString(Convert.FromBase64String(credentials));
                int separator = credentials.IndexOf(':');
                string name = credentials.Substring(0, separator);
                string password = credentials.Substring(separator + 1);

                return validated = UmbracoContext.Current.Security.ValidateBackOfficeCredentials(name, password);
            }
            return validated;
        }

        /// <summary>
        /// Gets the approriate Host URL for the call to the Portal based on the current Host URL. 
        /// This method makes sure that we use www in our requests to the portal if we have already 
        /// been redirected to the www subdomain.
        /// </summary>
        /// <param name="currentHostUrl"></param>
        /// <returns></returns>
        private string ConvertHostUrl(string currentHostUrl)
        {
            if (currentHostUrl.ToLowerInvariant().EndsWith("s1.cloudportal.example"))
            {
                return "www.s1.cloudportal.example";
            }

            if (currentHostUrl.ToLowerInvariant().EndsWith("stagingportal.example"))
            {
                return "www.stagingportal.example";
            }

            if (currentHostUrl.ToLowerInvariant().EndsWith("devportal.example"))
            {
                return "www.devportal.example";
            }

            // Reached by any trusted host that is not s1, staging or dev, which leaves hosts
            // ending in the plain cloudportal suffix.
            return "www.cloudportal.example";

        }
    }
}
