// Stand-in for the CMS host (v7 era): application start, context and startup scan. Not the host itself;
// only the members the parts call, doing the plain work.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Umbraco.Core.Logging;
using Umbraco.Core.ObjectResolution;
using Umbraco.Core.Persistence;
using Umbraco.Core.Services;

namespace Umbraco.Core
{
    public partial class ApplicationContext
    {
        public static ApplicationContext Current { get; set; }
        public CacheHelper ApplicationCache { get; private set; }
        public DatabaseContext DatabaseContext { get; private set; }
        public ServiceContext Services { get; private set; }
        /// <summary>
        /// Fixed to true in this stub, so every ApplicationEventHandler runs. In Umbraco this
        /// reports whether the installation is configured, and it can be false before installing or
        /// after an upgrade.
        /// </summary>
        public bool IsConfigured { get { return true; } }

        public ApplicationContext(DatabaseContext databaseContext)
        {
            DatabaseContext = databaseContext;
            ApplicationCache = new CacheHelper();
            Services = new ServiceContext(databaseContext);
        }
    }

    public class DatabaseContext
    {
        private readonly string _connectionString, _providerName;
        // Per context and thread, so a second context on another database (e.g. a second
        // environment) hands out its own database.
        private readonly System.Threading.ThreadLocal<UmbracoDatabase> _threadDatabase;

        public DatabaseContext(string connectionString, string providerName)
        {
            _connectionString = connectionString;
            _providerName = providerName;
            _threadDatabase = new System.Threading.ThreadLocal<UmbracoDatabase>(() => new UmbracoDatabase(_connectionString, _providerName));
        }

        /// <summary>One database per request, or per thread outside a request.</summary>
        public UmbracoDatabase Database
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null) return _threadDatabase.Value;
                var db = http.Items[typeof(DatabaseContext)] as UmbracoDatabase;
                if (db == null) http.Items[typeof(DatabaseContext)] = db = new UmbracoDatabase(_connectionString, _providerName);
                return db;
            }
        }
    }

    public interface IApplicationEventHandler
    {
        void OnApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext);
        void OnApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext);
        void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext);
    }

    public abstract class ApplicationEventHandler : IApplicationEventHandler
    {
        public void OnApplicationInitialized(UmbracoApplicationBase app, ApplicationContext ctx) { if (ShouldExecute(ctx)) ApplicationInitialized(app, ctx); }
        public void OnApplicationStarting(UmbracoApplicationBase app, ApplicationContext ctx) { if (ShouldExecute(ctx)) ApplicationStarting(app, ctx); }
        public void OnApplicationStarted(UmbracoApplicationBase app, ApplicationContext ctx) { if (ShouldExecute(ctx)) ApplicationStarted(app, ctx); }
        protected virtual void ApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext) { }
        protected virtual void ApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext) { }
        protected virtual void ApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext) { }
        protected virtual bool ExecuteWhenApplicationNotConfigured { get { return false; } }
        /// <summary>
        /// Because IsConfigured is fixed to true here, this always returns true and
        /// ExecuteWhenApplicationNotConfigured never changes anything. Umbraco also checks whether
        /// the database is configured, through ExecuteWhenDatabaseNotConfigured, which this stub
        /// does not have.
        /// </summary>
        private bool ShouldExecute(ApplicationContext ctx) { return ctx.IsConfigured || ExecuteWhenApplicationNotConfigured; }
    }

    /// <summary>The application class the site's Global.asax inherits (through Umbraco.Web.UmbracoApplication).</summary>
    public abstract class UmbracoApplicationBase : HttpApplication
    {
        public static event EventHandler ApplicationInit;

        public override void Init()
        {
            base.Init();
            ApplicationInit?.Invoke(this, EventArgs.Empty);
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            StartApplication(HostingEnvironment.MapPath("~/App_Data"));
        }

        /// <summary>Opens the host database (creating the host tables on first start), builds the
        /// ApplicationContext and runs every startup class of the parts found in bin/.</summary>
        public void StartApplication(string dataDirectory)
        {
            Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            LogHelper.Configure(Path.Combine(dataDirectory, "Logs"));
            var cs = ConfigurationManager.ConnectionStrings["umbracoDbDSN"];
            var dbContext = new DatabaseContext(cs.ConnectionString, cs.ProviderName);
            // This stub builds the host tables when the application starts, while Umbraco leaves
            // creating its tables to its install wizard.
            dbContext.Database.CreateDatabaseSchema(false);
            ApplicationContext.Current = new ApplicationContext(dbContext);
            OnApplicationStarting();
            RunStartupHandlers(this, ApplicationContext.Current);
            OnApplicationStarted();
        }

        protected virtual void OnApplicationStarting() { }
        protected virtual void OnApplicationStarted() { }

        /// <summary>The host's order: event handlers by weight (initialized, starting, started), then the legacy
        /// ApplicationBase classes and IApplicationStartupHandler classes, whose constructors do the work.</summary>
        public static void RunStartupHandlers(UmbracoApplicationBase app, ApplicationContext ctx)
        {
            var handlers = TypeFinder.FindClassesOfType<IApplicationEventHandler>()
                .OrderBy(t => t.GetCustomAttribute<WeightAttribute>()?.Weight ?? 100)
                .Select(t => (IApplicationEventHandler)Activator.CreateInstance(t, true)).ToList();
            foreach (var h in handlers) Run(h, x => x.OnApplicationInitialized(app, ctx));
            foreach (var h in handlers) Run(h, x => x.OnApplicationStarting(app, ctx));
            foreach (var h in handlers) Run(h, x => x.OnApplicationStarted(app, ctx));
            var legacy = TypeFinder.FindClassesOfType<object>().Where(t =>
                !typeof(IApplicationEventHandler).IsAssignableFrom(t) &&
                (HasBase(t, "umbraco.BusinessLogic.ApplicationBase") ||
                 t.GetInterfaces().Any(i => i.FullName == "umbraco.businesslogic.IApplicationStartupHandler")));
            foreach (var t in legacy) Run(t, x => Activator.CreateInstance(x, true));
        }

        private static bool HasBase(Type t, string name)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType) if (b.FullName == name) return true;
            return false;
        }

        private static void Run<T>(T target, Action<T> action)
        {
            try { action(target); }
            catch (Exception ex) { LogHelper.Error<UmbracoApplicationBase>("Startup class failed: " + target, ex.InnerException ?? ex); }
        }
    }

    /// <summary>Finds the concrete classes of the loaded assemblies and those in bin/.</summary>
    public static class TypeFinder
    {
        private static List<Type> _types;

        public static IEnumerable<Type> FindClassesOfType<T>()
        {
            return AllTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(T).IsAssignableFrom(t));
        }

        private static List<Type> AllTypes()
        {
            if (_types != null) return _types;
            var bin = HttpRuntime.AppDomainAppId != null ? HttpRuntime.BinDirectory : AppDomain.CurrentDomain.BaseDirectory;
            foreach (var dll in Directory.GetFiles(bin, "*.dll"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
            }
            var types = new List<Type>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                try { types.AddRange(a.GetTypes()); }
                catch (ReflectionTypeLoadException ex) { types.AddRange(ex.Types.Where(t => t != null)); }
                catch (Exception) { }
            }
            return _types = types;
        }
    }

    public static partial class ObjectExtensions
    {
        public static void DisposeIfDisposable(this object input)
        {
            (input as IDisposable)?.Dispose();
        }
    }

    public static class UriExtensions
    {
        private static readonly string[] ClientSide = { ".js", ".css", ".png", ".jpg", ".jpeg", ".gif", ".ico", ".svg", ".woff", ".woff2", ".ttf", ".map", ".html", ".htm" };

        public static bool IsClientSideRequest(this Uri url)
        {
            var ext = Path.GetExtension(url.LocalPath);
            return !string.IsNullOrEmpty(ext) && ClientSide.Contains(ext.ToLowerInvariant());
        }
    }
}

namespace Umbraco.Core.ObjectResolution
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WeightAttribute : Attribute
    {
        public WeightAttribute(int weight) { Weight = weight; }
        public int Weight { get; private set; }
    }
}

namespace Umbraco.Core.Configuration
{
    public static class UmbracoVersion
    {
        /// <summary>The one v7-era version this stand-in host is, the same in every environment.</summary>
        public static Version Current { get { return new Version(7, 8, 0); } }
    }

    public class UmbracoConfig
    {
        /// <summary>
        /// In this stub, For is an empty object. In Umbraco, For gives access to the configuration
        /// sections through methods such as UmbracoSettings().
        /// </summary>
        public static UmbracoConfig For { get; } = new UmbracoConfig();
    }
}
