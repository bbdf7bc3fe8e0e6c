// Stand-in for the CMS host (v7 era): the web side the parts call (request context, security, published
// content, caches, Web API base and routes). Not the host itself; only the members the parts call.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web.Mvc;
using Umbraco.Web.Security;
using Umbraco.Web.WebApi;

namespace Umbraco.Web
{
    /// <summary>The class the site's Global.asax inherits: the host start, the API routes and the request context.</summary>
    public class UmbracoApplication : UmbracoApplicationBase
    {
        public UmbracoApplication()
        {
            BeginRequest += (s, e) => UmbracoContext.EnsureContext(new HttpContextWrapper(Context), ApplicationContext.Current,
                new WebSecurity(new HttpContextWrapper(Context), ApplicationContext.Current), true);
            EndRequest += (s, e) =>
            {
                UmbracoContext.Current?.Dispose();
                (Context.Items[typeof(DatabaseContext)] as IDisposable)?.Dispose();
            };
        }

        protected override void OnApplicationStarted()
        {
            GlobalConfiguration.Configure(MapApiRoutes);
        }

        /// <summary>umbraco/api/{controller}/{action} for every UmbracoApiController; a [PluginController(area)] one
        /// answers at umbraco/{area}/{controller}/{action} and umbraco/backoffice/{area}/{controller}/{action}.</summary>
        public static void MapApiRoutes(HttpConfiguration config)
        {
            foreach (var type in TypeFinder.FindClassesOfType<UmbracoApiController>())
            {
                var area = (PluginControllerAttribute)Attribute.GetCustomAttribute(type, typeof(PluginControllerAttribute));
                var name = UrlHelperExtensions.ControllerName(type);
                foreach (var prefix in area == null ? new[] { "umbraco/api/" } : new[] { "umbraco/" + area.AreaName + "/", "umbraco/backoffice/" + area.AreaName + "/" })
                    config.Routes.MapHttpRoute(prefix + name, prefix + name + "/{action}/{id}", new { controller = name, id = RouteParameter.Optional });
            }
        }
    }

    public class UmbracoContext : IDisposable
    {
        private UmbracoContext(HttpContextBase http, ApplicationContext application, WebSecurity security)
        {
            HttpContext = http;
            Application = application;
            Security = security;
        }

        public static UmbracoContext Current
        {
            get { return System.Web.HttpContext.Current?.Items[typeof(UmbracoContext)] as UmbracoContext; }
        }

        public HttpContextBase HttpContext { get; private set; }
        public ApplicationContext Application { get; private set; }
        public WebSecurity Security { get; private set; }

        public static UmbracoContext EnsureContext(HttpContextBase http, ApplicationContext application, WebSecurity security, bool replaceContext)
        {
            var existing = http.Items[typeof(UmbracoContext)] as UmbracoContext;
            if (existing != null && !replaceContext) return existing;
            var context = new UmbracoContext(http, application, security);
            http.Items[typeof(UmbracoContext)] = context;
            return context;
        }

        public void Dispose()
        {
            if (HttpContext.Items[typeof(UmbracoContext)] == this) HttpContext.Items.Remove(typeof(UmbracoContext));
        }
    }

    /// <summary>Published content of the host.</summary>
    public class UmbracoHelper
    {
        private readonly ApplicationContext _application;
        public UmbracoHelper(ApplicationContext application) { _application = application; }

        public IEnumerable<IPublishedContent> TypedContentAtRoot()
        {
            return _application.Services.ContentService.GetRootContent().Where(c => c.Published).Cast<IPublishedContent>().ToList();
        }
    }
}

namespace Umbraco.Web.Security
{
    public class WebSecurity
    {
        private readonly ApplicationContext _application;

        /// <summary>
        /// The HTTP context argument is ignored in this stub and only the application context is
        /// kept, unlike Umbraco's WebSecurity, which keeps the request context to read the
        /// back-office authentication of that request.
        /// </summary>
        public WebSecurity(HttpContextBase httpContext, ApplicationContext applicationContext) { _application = applicationContext; }

        /// <summary>Sign-in is not rebuilt: the back-office user is the fixed administrator.</summary>
        public int GetUserId() { return umbraco.BusinessLogic.User.GetCurrent().Id; }

        public Umbraco.Core.Models.Membership.IUser CurrentUser
        {
            // Each call builds a new user with Id 0 named Administrator, whatever the request
            // carries. In Umbraco this property gives the user actually signed in to the back
            // office.
            get { return new Umbraco.Core.Models.Membership.User { Id = 0, Name = "Administrator" }; }
        }

        /// <summary>Checks a login and password against umbracoUser (enabled users with a password set).</summary>
        public bool ValidateBackOfficeCredentials(string login, string password)
        {
            var stored = _application.DatabaseContext.Database.Fetch<string>(
                "SELECT userPassword FROM umbracoUser WHERE userLogin = @0 AND userDisabled = 0", login).FirstOrDefault();
            return !string.IsNullOrEmpty(stored) && stored == HashPassword(password);
        }

        /// <summary>The stand-in's password hash: base64 of SHA-256 over the UTF-8 password.</summary>
        public static string HashPassword(string password)
        {
            using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
        }
    }
}

namespace Umbraco.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginControllerAttribute : Attribute
    {
        public PluginControllerAttribute(string areaName) { AreaName = areaName; }
        public string AreaName { get; private set; }
    }
}

namespace Umbraco.Web.WebApi
{
    public abstract class UmbracoApiController : ApiController
    {
        public ServiceContext Services { get { return ApplicationContext.Current.Services; } }
        public UmbracoHelper Umbraco { get { return new UmbracoHelper(ApplicationContext.Current); } }
    }

    public static class HttpRequestMessageExtensions
    {
        public static HttpResponseMessage CreateValidationErrorResponse(this HttpRequestMessage request, object model)
        {
            return request.CreateResponse(HttpStatusCode.BadRequest, model);
        }
    }

    public static class UrlHelperExtensions
    {
        /// <summary>The base URL (ending in /) of the API controller T, from the host's route convention.</summary>
        public static string GetUmbracoApiServiceBaseUrl<T>(this System.Web.Http.Routing.UrlHelper url, Expression<Func<T, object>> methodSelector)
            where T : UmbracoApiController
        {
            var area = (PluginControllerAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PluginControllerAttribute));
            return (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + "/umbraco/" + (area == null ? "api" : area.AreaName) + "/" + ControllerName(typeof(T)) + "/";
        }

        internal static string ControllerName(Type type)
        {
            return type.Name.EndsWith("Controller") ? type.Name.Substring(0, type.Name.Length - "Controller".Length) : type.Name;
        }
    }
}

namespace Umbraco.Web.WebApi.Filters
{
    /// <summary>The host's Web API filters namespace, which the parts import; they use none of its filters.</summary>
    internal static class FiltersNamespace { }
}
